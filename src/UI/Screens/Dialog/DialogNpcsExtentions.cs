/*
 * Resolves the name and picture a dialog NPC shows, putting the player's companion in place of the
 * NPC when its text holds a companion placeholder. Both methods fall back to the default companion
 * from game settings when the player's companion has no dialog picture, so the name and the
 * picture come from the same item.
 */
using Assets.Scripts.Common;

namespace UI.Screens.Dialog
{
    public static class DialogNpcsExtentions
    {
        private const string COMPANION_IMAGE_PLACEHOLDER = "{companion_image}";
        private const string COMPANION_NAME_PLACEHOLDER = "{companion}";

        private static ServerData.Item DefaultCompanion
        {
            get { return ServerData.Storage.GetStorage().GameSettings.CompanionDefault; }
        }

        public static string GetName(this ServerData.DialogNpcs npc)
        {
            if (npc.Name.Contains(COMPANION_NAME_PLACEHOLDER))
            {
                var item = ServerSide.UserInfo.GetUserInfo().Companion.Item;
                bool hasImage = item.DialogPicture.IsNonEmpty();
                // The picture check, not the name, picks the source item, matching GetImagePath.
                // The whole SecondName is returned, not spliced into npc.Name.
                return hasImage ? item.SecondName : DefaultCompanion.SecondName;
            }

            return npc.Name;
        }

        public static string GetImagePath(this ServerData.DialogNpcs npc)
        {
            if (npc.Picture.Contains(COMPANION_IMAGE_PLACEHOLDER))
            {
                var dialogPicture = ServerSide.UserInfo.GetUserInfo().Companion.Item.DialogPicture;
                return dialogPicture.IsNonEmpty() ? dialogPicture : DefaultCompanion.DialogPicture;
            }

            return npc.Picture;
        }
    }
}
