/*
 * Serves a list of psi capsules through the IAdapter count, item and index lookups, reading the
 * list it was given directly.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using UIExtension.Controllers;

namespace UI.Screens.PsiCapsule
{
    public class CapsuleUnitAdapter : IAdapter
    {
        private readonly List<ServerData.PsiCapsule> _list;

        public CapsuleUnitAdapter(List<ServerData.PsiCapsule> list)
        {
            _list = list;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public object GetItem(int index)
        {
            // An out-of-range index yields null instead of throwing.
            return _list.ElementAtOrDefault(index);
        }

        public int GetIndex(object item)
        {
            // A non-capsule item is cast to null, so it gives -1 unless the list itself contains
            // null.
            return _list.IndexOf(item as ServerData.PsiCapsule);
        }
    }
}
