/*
 * Globe hex marker for one sector. Init must run first: it stores the sector and grid generator,
 * computes a normalized globe rotation into the sector's data and publishes the sector id.
 * PostInit uses the same stored data to orient the icon. While enabled, each hex listens for
 * selection broadcasts and turns its collider on only when it is the selected sector, so Select on
 * one hex affects all the others. Fight either sends the fight event or, for a locked point, opens
 * a notification.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools.GlobeHexEditor;
using UI.Screens.Story;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public class GlobeHex : MonoBehaviour
    {
        public const string EVENT_FIGHT = "GlobePoint.fight";
        public const string EVENT_SELECT_POINT = "GlobePoint.selectPoint";

        [SerializeField] private Collider _collider;
        [SerializeField] private Transform _icon;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Holds -1 until Init publishes the sector id.
        /// </summary>
        private readonly UnityBehavior<int> _observablePointId = new UnityBehavior<int>(-1);
        public UnityBehavior<int> ObservablePointId => _observablePointId;

        private InterfaceLocker _locker;
        private GlobeGridGenerator _gridGenerator;
        private GlobeSectors _sector;

        public GlobeSectors Data { get; private set; }
        /// <summary>
        /// Reads Data, so it has a value only after Init has run.
        /// </summary>
        public Vector2 Rotation => Data.Rotation;
        
        /// <summary>
        /// Set from outside; Fight uses it to let pvp points through the lock check.
        /// </summary>
        public GlobePoints.TypeE OriginalType { get; set; }

        public void Init(GlobeSectors sector, GlobeGridGenerator gridGenerator)
        {
            _sector = sector;
            _gridGenerator = gridGenerator;

            var gridRotation = sector.Grid.GetRotation();
            var gridQuaternion = Quaternion.Euler(gridRotation);
            var coords = new Vector2Int(sector.X, sector.Y);
            // The 0.45 spacing and 3.2 radius must match the ones in PostInit, or the rotation and
            // the icon orientation will disagree.
            var hex2DPoint = HexCoordinatesHelper.GetPosition(coords, 0.45f);
            var globePoint = HexCoordinatesHelper.ProjectToGlobe(hex2DPoint, 3.2f);
            // The grid's own rotation is applied on top of the look rotation toward the projected
            // point.
            var q = gridQuaternion * Quaternion.LookRotation(globePoint);
            var rotation = q.eulerAngles;

            Data = sector;
            // Data is the sector object that was passed in, so this writes the rotation into it;
            // the implicit conversion to Vector2 drops the z angle.
            Data.Rotation = NormalizeRotation(rotation);
            _observablePointId.OnNext(Data.Id);
        }
        
        
        /// <summary>
        /// Wraps each angle into [-180, 180). For example, 350 becomes Repeat(530, 360) - 180 =
        /// -10, and 180 becomes Repeat(360, 360) - 180 = -180.
        /// </summary>
        public static Vector2 NormalizeRotation(Vector2 rotation)
        {
            rotation.x = Mathf.Repeat(rotation.x + 180, 360) - 180;
            rotation.y = Mathf.Repeat(rotation.y + 180, 360) - 180;
            return rotation;
        }

        void OnEnable()
        {
            if (_collider != null)
            {
                // The collider starts off and is enabled only by a selection broadcast that names
                // this hex.
                _collider.enabled = false;
            }

            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GlobeSectors, Transform>(EVENT_SELECT_POINT, OnSelect));


            // The locker may be missing; Fight treats a missing locker as unlocked.
            _locker = GetComponent<InterfaceLocker>();
        }

        public void OnDisable()
        {
            // Disposing here stops disabled hexes from reacting to selection.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Select()
        {
            CommandsStreams.Main.OnNext(EVENT_SELECT_POINT, Data, transform);
        }

        public void Fight()
        {
            var type = Data.GetCurrentType();
            // Fake point types never react to Fight.
            if (type == GlobePoints.TypeE.terrorFake || type == GlobePoints.TypeE.fake) return;
            // A locked point only shows its notification, except for daily bonuses and points
            // whose original type is pvp.
            if (_locker != null && !_locker.IsUnlocked && type != GlobePoints.TypeE.dailyBonuses && OriginalType != GlobePoints.TypeE.pvp)
            {
                ShowNotify();
                return;
            }

            // The fight event is sent for daily bonuses too, before the quest check below.
            CommandsStreams.Main.OnNext(EVENT_FIGHT, Data);

            if (type == GlobePoints.TypeE.dailyBonuses)
            {
                var quest = UserInfo.GetUserInfo().Quests.QuestInfos.Find(IsCompleted);
                // If any quest is already Completed, no daily-bonus notification is shown.
                if (quest != null) return;

                var message = GeneratorUtils.GetPhrase(Storage.GetStorage(), "GlobePointNotify_dailyBonuses");
                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(message));
            }
        }

        private static bool IsCompleted(QuestInfo quest)
        {
            return quest.Status.CurrentValue == QuestInfoBase.StatusType.Completed;
        }

        private void ShowNotify()
        {
            // The map is rebuilt on each call; types missing from it use the default given to
            // GetValueAlways.
            var phrases = new Dictionary<GlobePoints.TypeE, string>
            {
                {GlobePoints.TypeE.blakeBase, "GlobePointNotify_blakeBase"},
                {GlobePoints.TypeE.mine, "GlobePointNotify_mine"},
                {GlobePoints.TypeE.stash, "GlobePointNotify_stash"},
                {GlobePoints.TypeE.terrorFailed, "GlobePointNotify_failedTerror"},
                {GlobePoints.TypeE.mission, "GlobePointNotify_mission"},
                {GlobePoints.TypeE.terror, "GlobePointNotify_mission"},
                {GlobePoints.TypeE.dailyBonuses, "GlobePointNotify_dailyBonuses"}
            };

            var message = GeneratorUtils.GetPhrase(Storage.GetStorage(), phrases.GetValueAlways(Data.GetCurrentType(), string.Empty));
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(message));
        }

        private void OnSelect(GlobeSectors data, Transform pointTransform)
        {
            if (_collider != null)
            {
                // Every enabled hex receives the same broadcast, so this turns the collider on for
                // the selected hex and off for all the others.
                _collider.enabled = Data == data;
            }
        }

        /// <summary>
        /// This needs _sector and _gridGenerator, so Init must have run first.
        /// </summary>
        public void PostInit()
        {
            if (_icon != null)
            {
                var coords = new Vector2Int(_sector.X, _sector.Y);
                var gridQuaternion = Quaternion.Euler(_sector.Grid.GetRotation());
                var factory = _gridGenerator.HexFactory;
                var tr = base.transform.parent;
                var scale = tr.position;

                var hex2DPoint = HexCoordinatesHelper.GetPosition(coords, 0.45f);
                var globePoint = HexCoordinatesHelper.ProjectToGlobe(hex2DPoint, 3.2f);
                var finalGridPoint = tr.TransformPoint(gridQuaternion * globePoint);
                // The vector points from the hex's world position toward the parent's origin, so
                // -normal faces outward from the globe.
                var normal = (scale - finalGridPoint).normalized;

                var rightPoint = tr.TransformPoint(gridQuaternion * factory.GetHexPoint(4, coords));
                var leftPoint = tr.TransformPoint(gridQuaternion * factory.GetHexPoint(2, coords));
                // The icon's up axis runs from the factory's hex corner 2 to corner 4 in world
                // space.
                var up = (rightPoint - leftPoint).normalized;
                _icon.rotation = Quaternion.LookRotation(-normal, up);
            }
        }
    }
}
