/*
 * An object placed inline in text, set up from any number of arguments.
 */
namespace UI.TextWithInlinedObjects
{
    public interface IInlinedTextObject
    {
        void Initialize(params object[] args);
    }
}
