/*
 * Gives a list view one sorted snapshot of all mail. Server letters, locally stored letters and
 * the available static letters are merged and sorted once, in the constructor.
 */
using System.Collections.Generic;
using ServerSide;
using ServerSide.UserInfoComponents;
using UIExtension.Controllers;

namespace UI.Screens.Mail {
    public class MailListAdapter : IAdapter{
        public readonly List<Letter> Letters;

        public MailListAdapter() {
            UserInfo userInfo = UserInfo.GetUserInfo();
            Letters = userInfo.Letters.ToList();
            Letters.AddRange(LocalMailStorage.GetLetters());
            Letters.AddRange(StaticLettersManager.GetAvailableLetters());
            Letters.Sort();
        }

        public int GetCount() {
            return Letters.Count;
        }

        public object GetItem(int index) {
            return Letters[index];
        }

        public int GetIndex(object item) {
            // Returns -1 when the item is not in the snapshot.
            return Letters.IndexOf((Letter) item);
        }
    }
}
