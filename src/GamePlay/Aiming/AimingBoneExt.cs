/*
 * Treats a bone as usable only when the wrapper and Transform exist.
 */
namespace GamePlay.Aiming {
  public static class AimingBoneExt {
    public static bool IsValid( this AimingBone bone ) {
      return bone != null && bone.Bone != null;
    }
  }
}
