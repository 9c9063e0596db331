/*
 * Represents one selectable point on the globe, holding its server data and normalized rotation.
 * Selection is broadcast on the shared command stream, and every enabled point enables its
 * collider only if it is the selected one. Fight sends the fight command unless the point is a
 * fake terror or the interface lock blocks it. When the lock blocks it, a notification phrase for
 * the point's current type is shown instead.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using UI.Screens.Story;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens;
using UnityEngine;
using Yarx;

namespace UI.Screens.BaseMission
{
    public class GlobePoint : MonoBehaviour
    {
        public const string EVENT_FIGHT = "GlobePoint.fight";
        public const string EVENT_SELECT_POINT = "GlobePoint.selectPoint";

        [SerializeField]
        private Collider _collider;

        [HideInInspector]
        [SerializeField]
        private Vector2 _rotation;
        
        public GlobePoints Data { get; private set; }

        public Vector2 Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        private CompositeDisposable _subscriptions;
        private InterfaceLocker _locker;

        /// <summary>
        /// Checked in Fight besides the current type: a point whose original type is pvp passes the
        /// interface lock.
        /// </summary>
        public GlobePoints.TypeE OriginalType { get; set; }

        public void OnEnable()
        {
            if (_collider != null)
            {
                // Colliders start off, and only the OnSelect broadcast turns one back on.
                _collider.enabled = false;
            }
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GlobePoints, Transform>(EVENT_SELECT_POINT, OnSelect));
            // Looked up on each enable. Before the first enable it is null, and Fight then skips
            // the lock check.
            _locker = GetComponent<InterfaceLocker>();
        }

        public void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Init(GlobePoints data)
        {
            Data = data;
            Rotation = GlobeUIController.NormolizeRotation(Data.Rotation);
        }

        public void Select()
        {
            // Every enabled GlobePoint, this one included, receives this through OnSelect.
            CommandsStreams.Main.OnNext(EVENT_SELECT_POINT, Data, transform);
        }

        public void Fight()
        {
            var pointType = Data.GetCurrentType();
            if (pointType == GlobePoints.TypeE.terrorFake)
            {
                return;
            }

            // A locked interface blocks fighting, except for daily bonus points and points whose
            // original type is pvp.
            if (_locker != null && !_locker.IsUnlocked 
                && pointType != GlobePoints.TypeE.dailyBonuses
                && OriginalType != GlobePoints.TypeE.pvp)
            {
                ShowNotify();
                return;
            }
            CommandsStreams.Main.OnNext(EVENT_FIGHT, Data);
            // Only daily bonus points go on past the fight command.
            if (pointType != GlobePoints.TypeE.dailyBonuses)
            {
                return;
            }
            // The notification opens only when no quest is completed; any completed quest ends the
            // method here.
            QuestInfo questInfo = UserInfo.GetUserInfo().Quests.QuestInfos.Find(IsCompleted);
            if (questInfo != null)
            {
                return;
            }
            var phrase = GeneratorUtils.GetPhrase(Storage.GetStorage(), "GlobePointNotify_dailyBonuses");
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(phrase), false);
        }

        private static bool IsCompleted(QuestInfo quest)
        {
            return quest.Status.CurrentValue == QuestInfoBase.StatusType.Completed;
        }

        private void ShowNotify()
        {
            // The table is built on each call and maps the current type to a phrase key. Types
            // outside it, such as pvp, get the fallback that GetValueAlways is given.
            Dictionary<GlobePoints.TypeE, string> localises = new Dictionary<GlobePoints.TypeE, string>()
            {
                {GlobePoints.TypeE.blakeBase, "GlobePointNotify_blakeBase"},
                {GlobePoints.TypeE.mine, "GlobePointNotify_mine"},
                {GlobePoints.TypeE.stash, "GlobePointNotify_stash"},
                {GlobePoints.TypeE.terrorFailed, "GlobePointNotify_failedTerror"},
                {GlobePoints.TypeE.mission, "GlobePointNotify_mission"},
                {GlobePoints.TypeE.terror, "GlobePointNotify_terror"},
                {GlobePoints.TypeE.dailyBonuses, "GlobePointNotify_dailyBonuses"},
            };
            var phrase = GeneratorUtils.GetPhrase(Storage.GetStorage(), localises.GetValueAlways(Data.GetCurrentType(), string.Empty));
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(phrase), false);
        }

        private void OnSelect(GlobePoints data, Transform pointTransform)
        {
            if (_collider != null)
            {
                // Only the point whose Data equals the broadcast data keeps its collider enabled;
                // all the others switch theirs off.
                _collider.enabled = Data == data; 
            }
        }
    }
}
