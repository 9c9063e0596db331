/*
 * Renders the PvP results podium into a RenderTexture shown on a RawImage, driven entirely by
 * commands on the main stream. An initialize event sets the render target and then either stands
 * every ranked player on a slot or shows only the local owner on the defeat slot. Each model loads
 * asynchronously, and its animator is then posed by podium position and weapon kind. Weapons for
 * the other players are picked so that premium and distinct weapons are preferred. A separate
 * event moves name labels over the slot anchors, and subscriptions and the texture are released on
 * disable.
 */
using System.Collections.Generic;
using System.Linq;
using Network;
using static Network.AcceptData;
using Yarx.Subjects;
using Yarx;
using Common;
using Common.Scheduler;
using ServerData;
using UnityEngine.UI;
using UnityEngine;
using Assets.Scripts.Common;
using UI.Screens.FightPrepare;

namespace UI.Screens.MissionRewardsPvP
{
    public class PvpWinnersPedestal : MonoBehaviour
    {
        [SerializeField]
        Camera _camera;

        /// <summary>
        /// Slot i holds players[i] in score order, and the same index is used to place the name
        /// label for that player.
        /// </summary>
        [SerializeField]
        PvpPlace[] _placesSortedByZ;
        
        /// <summary>
        /// Used only on defeat, where the owner is the single model shown.
        /// </summary>
        [SerializeField]
        PvpPlace _defeatPlace;

        [SerializeField]
        GameObject _defeatBackground;

        [SerializeField]
        GameObject _winBackground;
        
        /// <summary>
        /// Swapped onto every loaded model's animator, replacing whatever controller the model came
        /// with.
        /// </summary>
        [SerializeField]
        RuntimeAnimatorController _pvpRuntimeAnimatorController;
        
        [System.Serializable]
        class PvpPlace
        {
            public GameObject Root;
            public Transform Anchor;
            public Animator Animator;
            public CustomPlayerLoader PlayerModelLoader;
        }

        /// <summary>
        /// Created in OnEnable and disposed in OnDisable, so the pedestal reacts to events only
        /// while active.
        /// </summary>
        CompositeDisposable _subscriptions;
        
        /// <summary>
        /// Render target created during late update after SetTarget; it is returned to TexturesPool
        /// on reset, on disable and before each new target.
        /// </summary>
        RenderTexture _texture;

        /// <summary>
        /// Weapon shown per player, including the owner; both model loading and animator setup read
        /// it and fall back to the player's first weapon when a player has no entry.
        /// </summary>
        Dictionary<Player, int> _otherPlayersWeapons = new Dictionary<Player, int>();

        /// <summary>
        /// Payloads are PedestalContext for initialize, none for reset and Text[] for label
        /// positions.
        /// </summary>
        public const string EVENT_INITIALIZE = "PvpWinnersPedestal.setPlayer";
        public const string EVENT_RESET = "PvpWinnersPedestal.reset";

        public const string EVENT_SET_LABELS_POSITION = "PvpWinnersPedestal.setLabelsPositions";

        /// <summary>
        /// A Defeat status shows only the owner on the gray defeat layout; any other status builds
        /// the full winners podium.
        /// </summary>
        void Initialize(PedestalContext pedestalContext)
        {
            var turnGray = pedestalContext.WinStatus == GameOverData.Status.Defeat;
            var pvpResultContext = pedestalContext.PvpResultContext;
            var players = pvpResultContext.PlayersSortedByScore;
            var places = pvpResultContext.PlayersPlaces;
            var bestWeaponId = pedestalContext.BestWeaponId;

            SetTarget(pedestalContext.Target);
            if (turnGray)
            {
                InitializeDefeatPedestal(pedestalContext.OwnerId, players, bestWeaponId);
            }
            else
            {
                InitializeWinnerPedestal(pedestalContext.OwnerId, players, places, bestWeaponId);
            }
        }

        void OnReset()
        {
             Singleton<TexturesPool>.Instance.Release(ref _texture);
        }

        /// <summary>
        /// The camera object is kept active but the component disabled, so Unity does not render it
        /// on its own; the previous texture is released first so re-targeting never holds two
        /// textures.
        /// </summary>
        void SetTarget(RawImage rawImage)
        {
            _camera.gameObject.SetActive(true);
            _camera.enabled = false;

            Singleton<TexturesPool>.Instance.Release(ref _texture);

            // Texture creation is deferred to LateUpdate of the current frame through the
            // scheduler, so _texture is filled only after that action runs.
            var action = new System.Action(() => { _texture = CameraTools.CreateRenderTexture(_camera, rawImage); });
            var scheduledAction = ScheduledActionFactory.CreateCurrentFrameAction(action);

            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", scheduledAction);
        }

        void InitializeWinnerPedestal(string ownerId, List<Player> players, List<int> places, int bestWeaponId)
        {
            _winBackground.SetActive(true);
            _defeatBackground.SetActive(false);
            _otherPlayersWeapons.Clear();
            
            // The owner is excluded from the search and then given bestWeaponId, so the owner's
            // weapon always overrides; First throws if ownerId is not among the players.
            _otherPlayersWeapons = GetPlayerWeapons(Storage.GetStorage(), players.Where(p => p.Id != ownerId), bestWeaponId);
            _otherPlayersWeapons[players.First(p => p.Id == ownerId)] = bestWeaponId;

            // Slots beyond the player count are hidden; for example, 3 slots and 2 players leave
            // slot 2 off. places must run parallel to players.
            for (var i = 0; i < _placesSortedByZ.Length; i++)
            {
                var playerExist = i < players.Count;
                _placesSortedByZ[i].Root.SetActive(playerExist);
                if (playerExist)
                {
                    _placesSortedByZ[i].Animator.SetInteger("PvpPlace", places[i]);
                    LoadPlayerModel(_placesSortedByZ[i], players[i], i);
                }
            }
        }

        void InitializeDefeatPedestal(string ownerId, List<Player> players, int bestWeaponId)
        {
            _winBackground.SetActive(false);
            _defeatBackground.SetActive(true);

            // The owner must be in the list, since First throws otherwise.
            var owner = players.First(player => player.Id == ownerId);
            _otherPlayersWeapons.Clear();
            _otherPlayersWeapons[owner] = bestWeaponId;
            // Index 0 with the loose flag makes the animator use Position 4 rather than a podium
            // position.
            LoadPlayerModel(_defeatPlace, owner, 0, true);
        }

        void LoadPlayerModel(PvpPlace place, Player player, int index, bool loose = false)
        {
            // The callback captures index and player, so the animator setup knows which slot the
            // finished model belongs to.
            place.PlayerModelLoader.Load(player.ArmorId, _otherPlayersWeapons.ContainsKey(player) ? _otherPlayersWeapons[player] : player.FirstWeaponItemId, loadedPlayer => UpdateLoadedPlayerAnimator(loadedPlayer, index, player, loose));
        }

        void UpdateLoadedPlayerAnimator(GameObject playerModel, int place, Player player, bool loose)
        {
            var animator = playerModel.GetComponentInChildren<Animator>();
            animator.runtimeAnimatorController = _pvpRuntimeAnimatorController;

            // Each slot plays at a different speed so the models do not move in lockstep: slot 0
            // plays at 0.9, slot 1 at 1.0 and slot 2 at 1.1.
            var animationSpeed = 0.9f + place * 0.1f;
            animator.speed = animationSpeed;
            animator.SetInteger("Position", loose ? 4 : place + 1);

            // Repeats the weapon choice made in LoadPlayerModel so that the pose matches the
            // weapon that was loaded.
            var weaponId = _otherPlayersWeapons.ContainsKey(player) ? _otherPlayersWeapons[player] : player.FirstWeaponItemId;
            var storage = Storage.GetStorage();
            var weaponType = storage.GetWeaponType(weaponId);

            var typeToInt = new Dictionary<WeaponKinds, int>
            {
                {WeaponKinds.submachine_gun, 1},
                {WeaponKinds.shot_gun, 2},
                {WeaponKinds.machine_gun, 3},
                {WeaponKinds.sniper_rifle, 4},
            };

            int weaponIdAnimator;
            // Weapon kinds outside the four mapped ones leave WeaponType at its current value.
            if (typeToInt.TryGetValue(weaponType, out weaponIdAnimator))
            {
                animator.SetInteger("WeaponType", weaponIdAnimator);
            }
        }

        /// <summary>
        /// Sets the WeaponType animator int for a weapon kind; kinds without a pose leave it as it
        /// is.
        /// </summary>
        public static void SetWeaponKindAnimator(WeaponKinds weaponKind, Animator animator)
        {
            // Same mapping as in UpdateLoadedPlayerAnimator; a change to either one must be made
            // in both.
            var typeToInt = new Dictionary<WeaponKinds, int>
            {
                {WeaponKinds.submachine_gun, 1},
                {WeaponKinds.shot_gun, 2},
                {WeaponKinds.machine_gun, 3},
                {WeaponKinds.sniper_rifle, 4},
            };

            int weaponIdAnimator;
            if (typeToInt.TryGetValue(weaponKind, out weaponIdAnimator))
            {
                animator.SetInteger("WeaponType", weaponIdAnimator);
            }
        }

        void OnEnable()
        {
            // Disposing first means a second enable without a disable does not subscribe twice.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PedestalContext>(EVENT_INITIALIZE, Initialize),
                CommandsStreams.Main.Subscribe(EVENT_RESET, OnReset),
                CommandsStreams.Main.Subscribe<Text[]>(EVENT_SET_LABELS_POSITION, UpdateLablesPositions)
            };
        }

        /// <summary>
        /// playersNames must not be longer than _placesSortedByZ, because label i is placed over
        /// slot i.
        /// </summary>
        void UpdateLablesPositions(Text[] playersNames)
        {
            for (var i = 0; i < playersNames.Length; i++)
            {
                var place = _placesSortedByZ[i];
                var playerName = playersNames[i];
                UpdateLablePosition(place.Anchor, playerName);
            }
        }

        void UpdateLablePosition(Transform worldPosition, Text playerName)
        {
            var screenCamera = playerName.canvas.worldCamera;
            // Projects the anchor through the pedestal camera, then maps that screen point into
            // the label parent's local space using the canvas camera.
            var pos = _camera.WorldToScreenPoint(worldPosition.transform.position);
            var playerNameRectTransform = playerName.rectTransform;
            var rt = playerNameRectTransform.parent as RectTransform;
            Vector2 localPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, pos, screenCamera, out localPosition);
            playerNameRectTransform.localPosition = localPosition;
        }

        void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Singleton<TexturesPool>.Instance.Release(ref _texture);
        }

        /// <summary>
        /// A weapon counts as premium when its id appears as an item bonus in any offer; the offers
        /// are scanned again on every call.
        /// </summary>
        private bool IsPremiumWeapon(Storage storage, int weaponId)
        {
            var premiumWeapons = storage.Offers.Values.SelectMany(o => o.Bonus).Where(b => b.DataIsItem()).Select(b => b.DataAsItem());
            return premiumWeapons.Any(item => item.Id.Id == weaponId);
        }

        /// <summary>
        /// Every player gets an entry, even an empty one, and both weapon slots are tested; a
        /// player holding the same id twice gets it listed twice.
        /// </summary>
        Dictionary<Player, List<int>> GroupWeaponsByPlayers(IEnumerable<Player> players, System.Func<int, bool> condition)
        {
            var playerWeapons = new Dictionary<Player, List<int>>();
            foreach (var player in players)
            {
                if (!playerWeapons.ContainsKey(player))
                {
                    playerWeapons[player] = new List<int>();
                }
                if (condition(player.FirstWeaponItemId))
                {
                    playerWeapons[player].Add(player.FirstWeaponItemId);
                }
                if (condition(player.SecondWeaponItemId))
                {
                    playerWeapons[player].Add(player.SecondWeaponItemId);
                }
            }

            return playerWeapons;
        }

        /// <summary>
        /// Three passes fill the map until every given player has a weapon, and each pass returns
        /// early once all players are covered.
        /// </summary>
        Dictionary<Player, int> GetPlayerWeapons(Storage storage, IEnumerable<Player> players, int playerWeaponId)
        {
            var selectedWeapons = new Dictionary<Player, int>();

            // Поиск игроков с дорогим оружием
            // Стараемся чтобы оружие не повторялось
            var playersWithOneExpansiveWeapon = GroupWeaponsByPlayers(players, weaponId => IsPremiumWeapon(storage, weaponId) && playerWeaponId != weaponId).OrderBy(pair => pair.Value.Count);
            // Players with the fewest candidates choose first, so they are less likely to lose
            // their only option; for example, A {10} takes 10, then B {10, 11} skips 10 and takes
            // 11. A player whose candidates are all taken is left for later passes.
            foreach (var pair in playersWithOneExpansiveWeapon)
            {
                foreach (var weaponId in pair.Value)
                {
                    if (selectedWeapons.Values.Contains(weaponId))
                    {
                        continue;
                    }
                    else
                    {
                        selectedWeapons[pair.Key] = weaponId;
                        break;
                    }
                }
            }
            // Early return once every player has a distinct premium weapon.
            if (selectedWeapons.Count == players.Count())
            {
                return selectedWeapons;
            }

            // Ищем игроков у которых есть дорогое оружие
            playersWithOneExpansiveWeapon = GroupWeaponsByPlayers(players, weaponId => IsPremiumWeapon(storage, weaponId)).Where(pair => pair.Value.Count > 0).OrderBy(pair => pair.Value.Count);
            // This pass allows repeats and the owner's best weapon, and it fills only players
            // still missing an entry.
            foreach (var pair in playersWithOneExpansiveWeapon)
            {
                if (selectedWeapons.ContainsKey(pair.Key))
                {
                    continue;
                }

                selectedWeapons[pair.Key] = pair.Value.ElementAt(0);
            }
            if (selectedWeapons.Count == players.Count())
            {
                return selectedWeapons;
            }

            // Ищем игроков с дешывым оружием
            var playersWithCheapWeapons = GroupWeaponsByPlayers(players, weaponId => !IsPremiumWeapon(storage, weaponId)).OrderBy(pair => pair.Value.Count);
            var firstPair = playersWithCheapWeapons.First();
            if (firstPair.Value.Count == 2)
            {
                var pair = playersWithCheapWeapons.First();
                selectedWeapons[pair.Key] = pair.Value.First();
                var lastPair = playersWithCheapWeapons.Last();
                // The first and last players take opposite ends of their lists, which spreads the
                // choice; these writes can overwrite earlier picks.
                selectedWeapons[lastPair.Key] = lastPair.Value.Last();
            }
            else
            {
                // At least one player is still unassigned here, because the previous check failed;
                // that player gets a cheap weapon whose kind differs from the first selected
                // weapon's kind.
                var pair = playersWithCheapWeapons.First(g => !selectedWeapons.ContainsKey(g.Key));
                selectedWeapons[pair.Key] =  pair.Value.Find(weaponId => storage.GetWeapon(weaponId).Kind.Type != storage.GetWeapon(selectedWeapons.Values.First()).Kind.Type);
            }

            return selectedWeapons;
        }
    }
}
