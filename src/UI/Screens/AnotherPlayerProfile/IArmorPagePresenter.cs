/*
 * A page presenter type that adds no members to IPagePresenter.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IArmorPagePresenter : IPagePresenter
    {
    }
}
