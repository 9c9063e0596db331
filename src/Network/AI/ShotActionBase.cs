using System;

namespace Network.AI
{
    /// <summary>
    /// Бот осуществляет выстрел. Доступно когда рядом есть игрок, в которого можно стрелять. Не меняет положения
    /// бота (ни поворота базы, ни башней). Нужно, чтобы бот выполнял это действие, когда его положение фиксируется другим
    /// действием (например, как у механического быка во время разорвись). В остальном аналогично ShootAction.
    /// Не поддерживает анимации.
    /// </summary>
    [Serializable]
    public class ShotAction : ActionBase
    {
        /// <summary>
        /// Ends at once and does not aim or turn; it relies on another action holding the bot's
        /// position.
        /// </summary>
        public override float BeginInvoke(Bot bot)
        {
            bot.UpdatePriorityTarget();
            bot.CurrentUnit.IsFiring = true;
            return 0f;
        }

        /// <summary>
        /// The ray is refreshed before every shot so the bot fires along its current facing.
        /// </summary>
        public override void Invoke(Bot bot)
        {
            bot.UpdateTargetRay();
            bot.Shoot();
        }

        public override void LastInvoke(Bot bot)
        {
            bot.CurrentUnit.IsFiring = false;
        }
    }

    [UnityEngine.AddComponentMenu("AI/Shot Action")]
    public class ShotActionDescription : ActionDescription
    {
        public ShotAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
