/*
 * Declares finish callbacks, one for PsiBallBullet and one for Bullet.
 */
using GamePlay;

namespace Network
{
    public interface IBulletFinishHandler
    {
        void OnPsiBulletFinish(PsiBallBullet bullet);

        void OnBulletFinish(Bullet bullet);
    }
}
