/*
 * Announces a grenadier suicide on the event bus on each enable after the ignored ones.
 */
using Yarx.Subjects;

namespace GamePlay.Audio
{
    public class GrenadierSuicideDetector : IgnoreEnableByCounterMonoBehaviour
    {
        public const string EVENT_GRENADIER_SUICIDE = "GrenadierSuicideDetector.Suicide";

        protected override void OnNotIgnorableEnable()
        {
            CommandsStreams.Main.OnNext(EVENT_GRENADIER_SUICIDE);
        }
    }
}
