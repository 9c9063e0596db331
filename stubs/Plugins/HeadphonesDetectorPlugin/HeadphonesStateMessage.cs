// Stand-in for the headphones detector plugin's state message: whether headphones are plugged in.
namespace HeadphonesDetectorPlugin
{
    public class HeadphonesStateMessage
    {
        public HeadphonesStateMessage(bool state)
        {
            State = state;
        }

        public bool State { get; private set; }
    }
}
