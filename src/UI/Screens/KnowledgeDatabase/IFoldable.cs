/*
 * Receives the item that was unfolded; contravariant in T.
 */
namespace UI.Screens.KnowledgeDatabase
{
    public interface IFoldable<in T>
    {
        void OnUnfolded(T item);
    }
}
