/*
 * Inherits the single-source PlaySound behaviour unchanged under a separate component name.
 */
namespace GamePlay.Audio
{
    public class PlaySoundByUiEvent : PlaySoundByMechanimEvent
    {
    }
}
