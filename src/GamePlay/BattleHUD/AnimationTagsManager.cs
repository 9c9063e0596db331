namespace GamePlay.BattleHUD
{
    /// <summary>
    /// Names of the animations HUD elements play.
    /// </summary>
    public static class AnimationTagsManager
    {
        public static class TagsUI
        {
            public const string INIT = "Init";
            public const string MONSTER_WAVE = "MonsterWave";
            public const string FINAL_WAVE = "FinalWave";
        }
    }
}
