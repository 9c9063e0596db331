/*
 * Declares a single OnDead callback for death handling.
 */
namespace Network.Client
{
    public interface IDeathHandler 
    {
        void OnDead();
    }
}
