/*
 * Keeps a name label and an image in step with the user's equipped companion id while enabled.
 * Each id value is looked up in the storage items and its title and sprite are shown, or both are
 * cleared when no item is found.
 */
using Assets.Scripts.Common;
using ServerData;
using Yarx;
using UI.Screens.Common;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Companions
{
    public class EquippedCompanionInfo : MonoBehaviour
    {
        [SerializeField] private Text _name;
        [SerializeField] private Image _image;

        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                userInfo.CompanionId.Subscribe(OnCompanionChanged)
            };
        }

        private void OnDisable()
        {
            // Disposing the subscription stops updates until the component is enabled again, when
            // a new subscription is made.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnCompanionChanged(int companionId)
        {
            var storageItems = ServerData.Storage.GetStorage().Items;
            var source = storageItems.GetValueAlways(companionId);
            _name.text = source != null ? source.Title : string.Empty;
            _image.sprite = source != null? source.LoadSprite() : null;
        }
    }
}
