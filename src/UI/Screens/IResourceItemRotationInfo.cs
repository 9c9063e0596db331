/*
 * Pairs a money code with a rotation value.
 */
using ServerSide;


namespace UI.Screens
{
    public interface IResourceItemRotationInfo
    {
        AdminInfo.MoneyCodes Code { get; }
        float Rotation { get; }
    }
}
