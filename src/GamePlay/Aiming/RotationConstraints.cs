/*
 * Defines rotation axes as bit values that combine with bitwise OR. RotateX is 1, RotateY is 2 and
 * RotateZ is 4, so RotateXZ is 1 | 4 = 5.
 */
namespace GamePlay.Aiming
{
    public enum RotationConstraints
    {
        RotateX = 1 << 0,
        RotateY = 1 << 1,
        RotateXY = RotateX | RotateY,
        RotateZ = 1 << 2,
        RotateXZ = RotateX | RotateZ,
        RotateYZ = RotateY | RotateZ,
        RotateXYZ = RotateX | RotateY | RotateZ
    }
}
