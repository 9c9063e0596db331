/*
 * Routes finished bullets and psi balls from the server command stream to one handler per owner
 * id. Handlers are registered with AddHandler, and a bullet whose owner has no handler is dropped.
 * Dispose ends both subscriptions and forgets every handler.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using Yarx;

namespace Network
{
    /// <summary>
    /// Hands each finished bullet of a game to the handler of the player who fired it.
    /// </summary>
    public class BulletsSystem : IDisposable
    {
        private readonly Dictionary<string, IBulletFinishHandler> _handlers = new Dictionary<string, IBulletFinishHandler>();
        private CompositeDisposable _subscriptions;

        public BulletsSystem(Game game)
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<Bullet>(Bullet.BULLET_FINISH, OnBulletFinish),
                CommandsStreams.Server.Subscribe<PsiBallBullet>(PsiBallBullet.EVENT_FINISH, OnPsiBulletFinish)
            };
        }

        public void AddHandler(string ownerId, IBulletFinishHandler handler)
        {
            // A second handler for the same owner replaces the first.
            _handlers[ownerId] = handler;
        }

        private void OnBulletFinish(Bullet bullet)
        {
            IBulletFinishHandler handler;
            // TryGetValue avoids the KeyNotFoundException an indexer would throw for owners with
            // no handler.
            if (_handlers.TryGetValue(bullet.OwnerId, out handler))
            {
                handler.OnBulletFinish(bullet);
            }
        }

        /// <summary>
        /// Psi balls use the same handler table but go to the handler's separate callback.
        /// </summary>
        private void OnPsiBulletFinish(PsiBallBullet bullet)
        {
            IBulletFinishHandler handler;
            if (_handlers.TryGetValue(bullet.OwnerId, out handler))
            {
                handler.OnPsiBulletFinish(bullet);
            }
        }

        public void Dispose()
        {
            _handlers.Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
