/*
 * Keeps the last selected weapon id per weapon kind in lazily created reactive values and sends
 * changes to the server. UpdateData fills them from the "lastSelectedWeapons" table, GetLastWeapon
 * falls back to the user's best weapon of a kind, and the lookup methods turn ids back into owned
 * weapons. Every value created here is subscribed to OnWeaponSet, which queues a
 * LastSelectedWeaponSetCommand on the main command stream.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;
using ServerSide.Commands;
using ServerData;

namespace ServerSide
{
    public class LastSelectedWeapons
    {
        const string LAST_WEAPON_KEY = "lastSelectedWeapons";
        
        private readonly UserInfo _userInfo;

        /// <summary>
        /// Kinds covered by GetAllLastSelectedWeapons; the shorter list below feeds
        /// GetBestLastPrimaryWeaponInfo.
        /// </summary>
        private readonly WeaponKinds[] _allWeaponKinds = new []
        {
            WeaponKinds.machine_gun,
            WeaponKinds.shot_gun,
            WeaponKinds.sniper_rifle,
            WeaponKinds.submachine_gun,
        };
        
        private readonly WeaponKinds[] _primaryWeaponKinds = new[]
        {
            WeaponKinds.machine_gun,
            WeaponKinds.submachine_gun,
        };

        private readonly Dictionary<ServerData.WeaponKinds, UnityBehavior<int>> LastSelected =
            new Dictionary<WeaponKinds, UnityBehavior<int>>();

        public LastSelectedWeapons(UserInfo userInfo)
        {
            _userInfo = userInfo;
        }
        
        public void UpdateData(Storage storage, Dictionary<string, object> data)
        {
            if(!data.ContainsKey(LAST_WEAPON_KEY))
            {
                return;
            }

            var weaponData =  JsonUtils.JsonGetHashtable(LAST_WEAPON_KEY, data);
            if(weaponData == null)
            {
                return;
            }

            foreach (var weaponKindData in weaponData)
            {
                // Keys that don't parse as a kind come back as None and are skipped.
                var kind = JsonUtils.ParseEnum(weaponKindData.Key, WeaponKinds.None);
                if(kind == WeaponKinds.None)
                {
                    continue;
                }
                
                if(!LastSelected.ContainsKey(kind))
                {
                    SetSubjectForKind(kind);
                }

                var newValue = BaseComponentInfo.ParseInt(weaponData, weaponKindData.Key);
                LastSelected[kind].OnNext(newValue);
            }
        }

        public UnityBehavior<int> GetLastWeapon(WeaponKinds kind)
        {
            if(LastSelected.ContainsKey(kind))
            {
                return LastSelected[kind];
            }

            // Starts at -2 rather than -1, so OnWeaponSet doesn't filter out the default id pushed
            // below, and that id is sent to the server. With no weapon of the kind, the value
            // stays -2.
            UnityBehavior<int> unityBehavior = SetSubjectForKind(kind, -2);

            UserInfoComponents.WeaponInfo currentWeaponInfo = GetDefaultWeaponInfo(kind);

            if(currentWeaponInfo != null)
            {
                unityBehavior.OnNext(currentWeaponInfo.Item.Id);
            }

            return unityBehavior;
        }

        public UserInfoComponents.WeaponInfo GetLastWeaponInfo(WeaponKinds kind)
        {
            var selectedWeaponId = GetLastWeapon(kind).CurrentValue;
            // An id with no owned weapon, such as -1 or -2, matches nothing.
            return _userInfo.AllWeapons.Find(_ => _.Item.Id == selectedWeaponId);
        }
        
        private UserInfoComponents.WeaponInfo GetDefaultWeaponInfo(WeaponKinds kind)
        {
            UserInfoComponents.WeaponInfo bestForType = _userInfo.GetBestWeapon(kind);
            return bestForType;
        }
        
        public UserInfoComponents.WeaponInfo GetBestLastPrimaryWeaponInfo()
        {
            return _userInfo.GetBestWeapon(_primaryWeaponKinds.Select(GetLastWeaponInfo));
        }
        
        public IEnumerable<UserInfoComponents.WeaponInfo> GetAllLastSelectedWeapons()
        {
            // Select is lazy: each enumeration calls GetLastWeaponInfo again, which can create
            // values and send commands for kinds not seen yet.
            return _allWeaponKinds.Select(GetLastWeaponInfo);
        }
        
        private UnityBehavior<int> SetSubjectForKind(WeaponKinds kind, int initialValue = -1)
        {
            // -1 is the previous id OnWeaponSet ignores, so the first value pushed from server
            // data into a fresh value is not sent back.
            var unityBehavior = new UnityBehavior<int>(initialValue);
            LastSelected[kind] = unityBehavior;
            unityBehavior.Subscribe(OnWeaponSet);
            return unityBehavior;
        }
        
        void OnWeaponSet(int currentWeaponId, int previousWeaponId)
        {
            if(previousWeaponId == -1)
            {
                return;
            }
            
            // Sent through the "AuthServerBehaviour.sendCommand" stream; success only logs both
            // ids and errors are ignored.
            GameCommandBase command = new LastSelectedWeaponSetCommand(currentWeaponId)
            {
                OnSuccess = data =>
                {
                    UnityEngine.Debug.LogFormat("[SetWeapon]  Previous ID: {0}  Current ID: {1}", previousWeaponId, currentWeaponId);
                },
                OnError = errorMessage => { }
            };
            
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }
    }
}
