/*
 * Describes one hit as an immediate part and a damage-over-time part, and applies the latter to a
 * player in equal ticks. It also maps code strings with a lowercase first letter to DamageTypeCode
 * values. Extension helpers convert between these codes and the storage damage types.
 */
using System.Collections.Generic;
using GamePlay;
using static Network.Server;
using ServerData;

namespace Network
{
    public class Damage
    {
        private string _ownerId;
        private Client.Player _player;
        private float _count;
        private float _tickTimer;
        private float _tickDuration;
        private int _damage;
        private int _weaponId;

        public Damage(DamageTypeCode code, Grenade.TypeE grenadeType, BodyParts part, int shortDamage, int longDamage = 0)
        {
            Code = code;
            GrenadeType = grenadeType;
            Part = part;
            ShortDamage = shortDamage;
            LongDamage = longDamage;
        }

        public DamageTypeCode Code { get; private set; }

        public Grenade.TypeE GrenadeType { get; private set; }

        public BodyParts Part { get; private set; }

        public int ShortDamage { get; private set; }

        public int LongDamage { get; private set; }

        /// <summary>
        /// Splits LongDamage into equal integer ticks and returns the total that will actually be
        /// dealt. Example: LongDamage 100 with 3 ticks over 3 s gives one tick per second of 33
        /// damage each and returns 99; the truncated remainder is dropped.
        /// </summary>
        public int Init(string ownerId, Client.Player player, float duration, int ticks, int weaponId)
        {
            _weaponId = weaponId;
            _ownerId = ownerId;
            _player = player;
            _count = ticks;
            _tickDuration = duration / ticks;
            _damage = (int) (LongDamage / (float) ticks);
            _tickTimer = _tickDuration;
            return (int) _count * _damage;
        }

        //true if end
        public bool Update(float dt)
        {
            // The tick timer runs down before the alive check, and a dead target ends the effect
            // with no further hit.
            _tickTimer -= dt;

            if (_player.Alive == false)
            {
                return true;
            }

            if (_tickTimer <= 0)
            {
                _count--;
                _tickTimer = _tickDuration;
                var hp = HpData.Create(
                    _player.FullHealth,
                    _damage,
                    this,
                    _player.Health,
                    _ownerId, _player.Id, _weaponId,
                    Client.Player.PlayerType.Enemy, true);
                hp.Position = _player.CurrentUnit.Chest.position;
                // Only the final tick is flagged for sending.
                hp.NeedToSend = _count <= 0;
                _player.Hit(hp);
            }

            return _count <= 0;
        }
    }

    public class DamageTypeCodeCreator
    {
        public static Dictionary<string, DamageTypeCode> _map;

        static DamageTypeCodeCreator()
        {
            _map = new Dictionary<string, DamageTypeCode>();

            foreach (var value in System.Enum.GetNames(typeof(DamageTypeCode)))
            {
                // Only the first letter is lowercased, so the enum name Physical is stored under
                // the key physical.
                string lower = char.ToLower(value[0]) + value.Substring(1);
                _map.Add(lower, (DamageTypeCode) System.Enum.Parse(typeof(DamageTypeCode), value));
            }
        }

        public static DamageTypeCode Create(string code)
        {
            // An unknown string throws KeyNotFoundException from the dictionary lookup.
            return _map[code];
        }
    }
    
    public static class DamageTypeCodeEx
    {
        public static DamageTypeCode GetDamageTypeCode(this DamageTypes type)
        {
            return DamageTypeCodeCreator.Create(type.Code);
        }

        public static DamageTypes GetDamageType(this DamageTypeCode type, ServerData.Storage storage)
        {
            return storage.DamageTypesMap[type];
        }
    }
}
