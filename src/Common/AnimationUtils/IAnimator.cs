/*
 * Abstracts setting animator parameters by string key: bools, integers and triggers.
 */
namespace Common.AnimationUtils
{
    public interface IAnimator
    {
        void SetBool(string key, bool value);
        void SetInteger(string key, int value);
        void SetTrigger(string key);
        void ResetTrigger(string key);
    }
}
