/*
 * Holds one public string constant, so every reader shares the same key text.
 */
namespace Common
{
    public static class GlobalPlayerPrefsKeys
    {
        public const string IGNORE_NEW_ITEM_WINDOW_KEY = "NewItemsScreenController.IgnoreNewItemWindow";
    }
}
