namespace UI.Screens.FightPrepare.Assault
{
    public static class MeshEffectController
    {
        /// <summary>
        /// Values of the _HighlightType shader property of a model.
        /// </summary>
        public enum MeshType
        {
            None,
            Played
        }
    }
}
