/*
 * Announces the priestess transformation on the event bus on each enable after the ignored ones.
 */
using Yarx.Subjects;

namespace GamePlay.Audio
{
    public class PriestessArchontDetector : IgnoreEnableByCounterMonoBehaviour
    {
        public const string EVENT_PRIESTESS_TRANSFORMATION = "PriestessArchontDetector.Transformation";

        protected override void OnNotIgnorableEnable()
        {
            CommandsStreams.Main.OnNext(EVENT_PRIESTESS_TRANSFORMATION);
        }
    }
}
