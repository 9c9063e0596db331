/*
 * Lists two page directions: next is 0 and previous is 1.
 */
namespace SolteLor
{
    public enum PageDirection
    {
        PAGE_DIRECTION_NEXt = 0,
        PAGE_DIRECTION_PREV = 1,
    }
}
