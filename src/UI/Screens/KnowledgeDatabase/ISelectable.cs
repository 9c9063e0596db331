/*
 * Receives the item that was selected; contravariant in T.
 */
namespace UI.Screens.KnowledgeDatabase
{
    public interface ISelectable<in T>
    {
        void OnSelected(T item);
    }
}
