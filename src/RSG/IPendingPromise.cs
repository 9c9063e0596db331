/*
 * Declares two pending promise interfaces that each expose an Id. Resolve takes no value in the
 * first and a PromisedT in the second. Both inherit Reject from IRejectable.
 */
namespace RSG
{
    public interface IPendingPromise : IRejectable
    {
        int Id { get; }
        void Resolve();
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        int Id { get; }
        void Resolve(PromisedT value);
    }
}
