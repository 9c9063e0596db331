/*
 * Globe-side summary of the player's base: reactor fill percentage, the item in production and the
 * technology being studied, each shown through an animator flag and a text. InitWithContext loads
 * user info and storage and fills all three. Update then refreshes the reactor every frame and the
 * other two once their tracked end time passes, so InitWithContext must run before the first
 * Update. The Open methods set a pending flag and ask the globe to hide. When the globe-hidden
 * command arrives, each set flag opens its base screen and all flags reset.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
    [UiScreen(Type = ScreenType.BaseInfo)]
    public class BaseInfoScreen : MonoBehaviour, IInitWithContext
    {
        private const string ANIMATOR_EMPTY_KEY = "isNothing";

        [SerializeField] private InfoItem _reactorFillInfo;
        [SerializeField] private InfoItem _productionItemInfo;
        [SerializeField] private InfoItem _studyingTechInfo;

        private UserInfo _userInfo;
        private Storage _storage;

        private UserInfoComponents.ProductionInfo.Slot _productionSlot;
        private UserInfo.Technology _technology;

        /// <summary>
        /// Pending navigation requests, set by the Open methods and consumed in OnGlobeHidden so
        /// the target screen opens only after the globe is hidden.
        /// </summary>
        private bool _isNeedOpenReactor;
        private bool _isNeedOpenProduction;
        private bool _isNeedOpenLab;

        private CompositeDisposable _subscriptions;

        public void InitWithContext(object context)
        {
            _userInfo = AuthServer.Get().UserInfo.CurrentValue;
            _storage = Storage.GetStorage();

            UpdateReactorInfo();
            UpdateProductionInfo();
            UpdateTechnologyInfo();
        }

        private void Start()
        {
            // Subscribed once in Start and released in OnDestroy, so the subscription survives
            // enable and disable cycles.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("GlobeUIController.globeHidden", OnGlobeHidden)
            };
        }

        private void Update()
        {
            var currTime = UserInfoComponents.TimeManager.Get().Now;

            // A recheck runs only once the tracked end time has passed. If the reload finds no
            // slot or technology, the field becomes null and no further recheck happens until
            // InitWithContext runs again.
            if (_productionSlot != null && currTime > _productionSlot.EndTime)
                UpdateProductionInfo();
            if (_technology != null && currTime > _technology.StudyTime)
                UpdateTechnologyInfo();
            UpdateReactorInfo();
        }

        private void UpdateReactorInfo()
        {
            var collectedResources = _userInfo.Buildings.ReactorController.Reactor.GetCollectedCount();
            var fullCapacity = _userInfo.Buildings.ReactorController.Reactor.ReactorSettings.Capacity;

            // The ANIMATOR_EMPTY_KEY flag here is true exactly when the collected count equals the
            // capacity.
            _reactorFillInfo.Animator.SetBool(ANIMATOR_EMPTY_KEY, collectedResources == fullCapacity);
            // Percentage of capacity: 45 collected of 120 gives 100 * 45 / 120, which is 37 with
            // integer counts.
            _reactorFillInfo.Value.text = Utils.F(GeneratorUtils.GetPhrase(_storage, "GlobeBaseReactorValue"),
                100 * collectedResources / fullCapacity);
        }

        private void UpdateProductionInfo()
        {
            _productionSlot = _userInfo.ProductionInfo.GetCurrentSlotInProduction();
            // No slot in production means no item, which sets the empty flag and shows the
            // not-started phrase.
            var item = _productionSlot != null ? _storage.Items.GetValue(_productionSlot.ItemId) : null;

            _productionItemInfo.Animator.SetBool(ANIMATOR_EMPTY_KEY, item == null);
            _productionItemInfo.Value.text = item != null
                ? item.Title
                : GeneratorUtils.GetPhrase(_storage, "GlobeBaseNotStarted");
        }

        private void UpdateTechnologyInfo()
        {
            var now = UserInfoComponents.TimeManager.Get().Now;
            // Only a technology that is still learning and not yet past its study time counts. The
            // first match is kept so Update can refresh once its StudyTime passes.
            _technology =
                _userInfo.Technologies.Find(technology =>
                    technology.State.CurrentValue == UserInfo.Technology.StateE.Learning && now < technology.StudyTime);

            _studyingTechInfo.Animator.SetBool(ANIMATOR_EMPTY_KEY, _technology == null);
            _studyingTechInfo.Value.text = _technology != null
                ? _technology.StorageTech.Title
                : GeneratorUtils.GetPhrase(_storage, "GlobeBaseNotStarted");
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnGlobeHidden()
        {
            if (_isNeedOpenReactor)
                CommandsStreams.Main.OnNext("BottomConroller.LoadScene", BottomConroller.BaseSceneType.Lab);
            if (_isNeedOpenProduction)
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.WeaponProduction);
            if (_isNeedOpenLab)
                OpenTechnologyScreenIfNeed();

            // All flags reset together, so a later globe hide opens nothing unless a new request
            // was made.
            _isNeedOpenReactor = _isNeedOpenLab = _isNeedOpenProduction = false;
        }

        private void OpenTechnologyScreenIfNeed()
        {
            // Unlike UpdateTechnologyInfo, this ignores StudyTime: any learning technology opens
            // its study info screen, and otherwise the technology tree opens.
            var studyingTech =
                UserInfo.GetUserInfo().Technologies.FirstOrDefault(
                    tech => tech.State.CurrentValue == UserInfo.Technology.StateE.Learning);
            var screenType = studyingTech != null ? ScreenType.TechnologyStudyInfo : ScreenType.TechnologyTree;
            var context = Utils.WrapToContext(studyingTech);
            BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Lab, screenType, context);
        }

        public void OpenProductionScreen()
        {
            _isNeedOpenProduction = true;
            HideGlobe();
        }

        public void OpenReactorScreen()
        {
            _isNeedOpenReactor = true;
            HideGlobe();
        }

        public void OpenLabScreen()
        {
            _isNeedOpenLab = true;
            HideGlobe();
        }

        private void HideGlobe()
        {
            // Requests the globe screen and then its hide; the actual navigation waits for the
            // globe-hidden command handled in OnGlobeHidden.
            CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
            CommandsStreams.Main.OnNext("GlobeUIController.globeHide");
        }

        [Serializable]
        private class InfoItem
        {
            public Animator Animator;
            public Text Value;
        }
    }
}
