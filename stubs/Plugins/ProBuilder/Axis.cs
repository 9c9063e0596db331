// Stand-in for ProBuilder 2's Axis: the direction a generated shape faces.
namespace ProBuilder2.Common
{
    public enum Axis
    {
        Up
    }
}
