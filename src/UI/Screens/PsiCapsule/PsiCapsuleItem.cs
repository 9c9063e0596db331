/*
 * A list cell for one psi capsule. Init caches the animator and user info and draws the cell, and
 * the cell redraws whenever the capsule-updated command is published. Drawing rebuilds
 * PsiCapsuleInfo and sets the animator's UnitState from its state. For a ready capsule, it also
 * watches the upgrade price, so the state drops to not-enough-money when the player can't pay. It
 * then fills the title, kill counter and portrait, and positions the portrait from per-unit
 * offsets.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.PsiCapsule
{
    public class PsiCapsuleItem : MonoBehaviour
    {
        public const string EVENT_PSI_CAPSULE_CLICK = "PsiCapsuleItem.EventPsiCapsuleClick";

        /// <summary>
        /// Equals the integer value of PsiCapsuleInfo.StateE.NotEnoughMoney.
        /// </summary>
        private const int UNIT_STATE_NOT_ENOUGH_MONEY = 3;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _counter;

        [SerializeField]
        private Image _image;

        private ServerSide.UserInfo _userInfo;

        private Animator _animator;

        private ServerData.PsiCapsule _psiCapsule;

        private PsiCapsuleInfo _psiCapsuleInfo;

        private CompositeDisposable _subscriptions;

        private UserMoneyObserver _moneyObserver;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            // The subscription lasts until OnDestroy, so a hidden cell still redraws on updates.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("PsiCapsuleUnitScreen.EventPsiCapsuleUpdated", UpdateView));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        public void Init(ServerData.PsiCapsule psiCapsule)
        {
            // Looked up on the first Init only, and reused by later ones.
            _animator = _animator ?? (_animator = GetComponent<Animator>());
            _userInfo = _userInfo ?? (_userInfo = ServerSide.UserInfo.GetUserInfo());
            _psiCapsule = psiCapsule;

            UpdateView();
        }

        private void UpdateView()
        {
            _psiCapsuleInfo = new PsiCapsuleInfo(_psiCapsule);

            // The previous money observer is dropped on every redraw, so only a capsule that is
            // still ready gets a new one.
            Utils.DisposeAndSetNull(ref _moneyObserver);
            _animator.SetInteger("UnitState", (int)_psiCapsuleInfo.State);
            if (_psiCapsuleInfo.State == PsiCapsuleInfo.StateE.ReadyToUprgade)
            {
                Utils.DisposeAndSetNull(ref _moneyObserver);
                _moneyObserver = new UserMoneyObserver(_psiCapsuleInfo.PsiCapsuleLevel.Price, isEnoughMoney =>
                {
                    // Ready and affordable keeps UnitState 1; otherwise it becomes 3.
                    _animator.SetInteger("UnitState", isEnoughMoney ? (int)_psiCapsuleInfo.State : UNIT_STATE_NOT_ENOUGH_MONEY);
                });
                _moneyObserver.Update();
            }

            _title.text = _psiCapsule.Unit.Title; 
            // For example "7/10"; the first number is already capped at the limit by
            // PsiCapsuleInfo.
            _counter.text = $"{_psiCapsuleInfo.CurrentKillsCount}/{_psiCapsuleInfo.LevelLimitKillsCount}";
            // Falls back to Picture when Portrait is empty.
            _image.sprite = Tools.AtlasManager.Load(_psiCapsule.Unit.Portrait.IsNonEmpty() ? _psiCapsule.Unit.Portrait : _psiCapsule.Unit.Picture);

            var rectTransform = _image.GetComponent<RectTransform>();
            var anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.x = _psiCapsule.Unit.PsiCapsulePicturePosX;
            rectTransform.anchoredPosition = anchoredPosition; 

            var offsetMax = rectTransform.offsetMax;
            // Negated, so a positive PsiCapsulePictureTop moves the image's top edge down; 20
            // gives offsetMax.y of -20.
            offsetMax.y = -_psiCapsule.Unit.PsiCapsulePictureTop;
            rectTransform.offsetMax = offsetMax; 
        }

        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_PSI_CAPSULE_CLICK, _psiCapsule);
        }
    }
}
