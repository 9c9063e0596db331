/*
 * Player state for a stun. Entering zooms out, stops movement, plays the stun animation, hides the
 * weapon, and locks aiming and consumables both on the client and in unit state. Leaving reverses
 * these steps. Each logic update returns the player to standing once the stun controller reports
 * the stun is over.
 */
using static Network.Server;

namespace Network.Client.States {
  public class StunState : PlayerState {
    private bool _shouldStartReloadOnExit;

    public StunState(Player player) : base(player) {
    }

    public override void OnEnter() {
      Player.CurrentUnit.Zoom(false);
      Player.StopMove();
      Player.StartStunAnimation();

      Player.Send(PacketCode.LockConsumables, LockConsumablesData.Create(true, true, true));
      Player.Send(PacketCode.AnimationLockAiming, LockAiming.Create(true));
      Player.CurrentUnit.State.IsLockAiming.UpdateValue(true);

      if (Player.CurrentUnit.CurrentWeapon != null) {
        Player.CurrentUnit.CurrentWeapon.SetActive(false);
      }
    }

    public override void OnExit() {
      Player.CurrentUnit.SetActiveLaser(true);
      Player.StopStunAnimation();
      // The third lock flag stays true on exit, the same as on entry.
      Player.Send(PacketCode.LockConsumables, LockConsumablesData.Create(false, false, true));
      Player.Send(PacketCode.AnimationLockAiming, LockAiming.Create(false));
      Player.CurrentUnit.State.IsLockAiming.UpdateValue(false);

      if (Player.CurrentUnit.CurrentWeapon != null) {
        Player.CurrentUnit.CurrentWeapon.SetActive(true);
      }
    }

    public override void UpdateLogic() {
      if (!Player.StunController.IsStunned()) {
        Player.ChangeState(Player.StandState);
      }
    }

    /// <summary>
    /// The body is empty, so incoming hits get no state-specific reaction while stunned.
    /// </summary>
    public override void Hit(HpData data) {
    }
  }
}
