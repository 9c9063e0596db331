/*
 * Routes a reset request for one kind of highlight to the controller that owns it; Rim is the only
 * kind.
 */
namespace GamePlay
{
    /// <summary>
    /// The highlights of one unit, by kind.
    /// </summary>
    public class HighlightManager
    {
        public enum HeighlightType
        {
            Rim
        }

        private readonly RimHighlightController _rimHighlight;

        public HighlightManager(RimHighlightController rimHighlight)
        {
            _rimHighlight = rimHighlight;
        }

        public void ResetHighlight(HeighlightType type)
        {
            // Any other value does nothing.
            if (type == HeighlightType.Rim)
            {
                _rimHighlight.ResetHighlight();
            }
        }
    }
}
