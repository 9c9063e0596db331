/*
 * Anything with a string identifier that can be read and set.
 */
namespace UI.Screens.Story
{
    public interface IHaveIdentifier
    {
        string Identifier { get; set; }
    }
}
