/*
 * Holds a ChangeImmortalModeAction set in the inspector and returns that same instance from
 * GetAction.
 */
namespace Network.AI
{
    public class ChangeImmortalModeActionDescription : ActionDescription
    {
        public ChangeImmortalModeAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
