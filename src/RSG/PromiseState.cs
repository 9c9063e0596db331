/*
 * Lists three promise states; Pending is 0 and the default value.
 */
namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }
}
