namespace GamePlay.Aiming
{
    public static class AimingTargetExt
    {
        /// <summary>
        /// The target's owner as T; null when there is no target or its owner is not a T.
        /// </summary>
        public static T SafeGetOwner<T>(this IAimingTarget target) where T : class
        {
            return target == null ? null : target.GetOwner() as T;
        }
    }
}
