/*
 * Player state that overrides nothing, so it uses every base handler.
 */
namespace Network
{
    public class PsiState : PlayerState
    {
        public PsiState(Client.Player player)
            : base(player)
        {
        }
    }
}
