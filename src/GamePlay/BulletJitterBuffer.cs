/*
 * Spreads client bullet creation so that shots from one unit land on separate frames. Schedule
 * publishes a request on the main command stream. OnSchedule gives each shot a frame no earlier
 * than the next one and after that unit's last scheduled frame. Update, which its owner must call
 * each frame, creates bullets for due shots and drops them. The subscription lasts from
 * construction until Dispose.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace GamePlay
{
    public class BulletJitterBuffer : IDisposable
    {
        public const string EVENT_SCHEDULE = "BulletJitterBuffer.schedule";

        private struct ShotInfo
        {
            public string Id;
            public Unit Unit;
            public WeaponView Weapon;
            public int Frame;
        }

        private IDisposable _subscription = null;
        /// <summary>
        /// Last frame handed out per unit id.
        /// </summary>
        private Dictionary<string, int> _bulletFramesInfo = new Dictionary<string, int>();
        private List<ShotInfo> _shots = new List<ShotInfo>();

        public BulletJitterBuffer()
        {
            _subscription = CommandsStreams.Main.Subscribe<Unit, WeaponView>(EVENT_SCHEDULE, OnSchedule);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        public static void Schedule(Unit unit, WeaponView weapon)
        {
            CommandsStreams.Main.OnNext(EVENT_SCHEDULE, unit, weapon);
        }

        /// <summary>
        /// Example: three calls for one unit during frame 100 get frames 101, 102 and 103.
        /// </summary>
        private void OnSchedule(Unit unit, WeaponView weapon)
        {
            var id = unit.Id;
            var lastFrame = Time.frameCount + 1;

            if (_bulletFramesInfo.ContainsKey(id))
            {
                var frame = _bulletFramesInfo[id];
                if (frame >= lastFrame)
                {
                    lastFrame = frame + 1;
                }
                frame = lastFrame;
                _bulletFramesInfo[id] = frame;
            }
            else
            {
                _bulletFramesInfo[id] = lastFrame;
            }

            _shots.Add(new ShotInfo
            {
                Id = id,
                Unit = unit,
                Weapon = weapon,
                Frame = lastFrame
            });
        }

        public void Update()
        {
            foreach(var shot in _shots)
            {
                var unit = shot.Unit;
                // A shot is skipped if its unit is gone or now carries another id. Due shots are
                // removed either way.
                if (unit != null && unit.Id == shot.Id && IsExpired(shot))
                {
                    unit.CreateClientBullets(shot.Weapon);
                }
            }

            _shots.RemoveAll(IsExpired);
        }

        private bool IsExpired(ShotInfo shot)
        {
            return Time.frameCount >= shot.Frame;
        }
    }
}
