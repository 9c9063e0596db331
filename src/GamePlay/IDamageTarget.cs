/*
 * Lets damage logic ask whether a target is mechanical or armored.
 */
namespace GamePlay
{
    public interface IDamageTarget
    {
        bool IsTargetMechanical();
        bool IsTargetArmored();
    }
}
