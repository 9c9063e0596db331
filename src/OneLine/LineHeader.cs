/*
 * Lists two line header values, with None as 0 and the default value.
 */
namespace OneLine
{
    public enum LineHeader
    {
        None = 0,
        Short = 1
    }
}
