namespace Network.AI
{
    /// <summary>
    /// Стреляет в игрока с помощью лучевого оружия. Доступно когда рядом есть игрок, в которого можно стрелять.
    /// </summary>
    [UnityEngine.AddComponentMenu("AI/RayShoot Action")]
    public class RayShootActionDescription : ActionDescription
    {
        /// <summary>
        /// Inspector component that exposes a RayShootAction for editing and hands back that same
        /// instance.
        /// </summary>
        public RayShootAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
