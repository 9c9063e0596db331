/*
 * Base class for the player state machine. Every handler is a no-op except Hit, which passes
 * damage to Player.HitImpl. Subclasses override only the handlers they react to.
 */
using Network.AI;

namespace Network
{
    public abstract class PlayerState : IUpdatable, IHasUpdate
    {
        protected PlayerState(Client.Player player)
        {
            // The owning player is fixed here; the private setter means subclasses read it but
            // never replace it.
            Player = player;
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void Hit(HpData data)
        {
            // Default hit handling goes straight to the player; states such as the intro override
            // this to ignore hits.
            Player.HitImpl(data);
        }

        public virtual void UpdateLogic()
        {
        }

        public virtual void Move(MoveData data)
        {
        }

        public virtual void StopMove(Client.Player player)
        {
        }

        public virtual void Up()
        {
        }

        public virtual void Down()
        {
        }

        public virtual void ChangeWeapon()
        {
        }

        public virtual void Fire()
        {
        }

        public virtual void Hide()
        {
        }

        public virtual void Consume(Client.Consumable.BaseConsumable consumable)
        {
        }

        public Client.Player Player { get; private set; }
    }
}
