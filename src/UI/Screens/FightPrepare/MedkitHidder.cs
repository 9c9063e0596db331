/*
 * Moves the launcher button and row into the medkit's place while the medkit is locked, and back
 * to their own positions once it is unlocked. UpdateMedkitButtonState has to be called whenever
 * the unlock state may have changed, because nothing here reacts to it.
 */
using ServerSide;
using UnityEngine;

namespace UI.Screens.FightPrepare {
public class MedkitHidder {
    
    readonly RectTransform _medkitRowTransform;
    readonly RectTransform _medkitButtonTransform;

    readonly RectTransform _launcherRowTransform;
    readonly RectTransform _launcherButtonTransform;

    readonly Vector2 _launcherButtonPosition;
    readonly Vector2 _launcherRowPosition;

    public MedkitHidder(RectTransform medkitRowTransform, RectTransform medkitButtonTransform, RectTransform launcherRowTransform, RectTransform launcherButtonTransform) {
        _launcherButtonTransform = launcherButtonTransform;
        _launcherRowTransform = launcherRowTransform;
        _medkitButtonTransform = medkitButtonTransform;
        _medkitRowTransform = medkitRowTransform;

        // The launcher positions are captured only once, so the constructor must run while the
        // launcher is still at its default layout; every later unlocked update restores these
        // values.
        _launcherButtonPosition = _launcherButtonTransform.anchoredPosition;
        _launcherRowPosition = _launcherRowTransform.anchoredPosition;
    }

    public void UpdateMedkitButtonState() {
        var userInfo = UserInfo.GetUserInfo();
        var medkitState = userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.Medkit);
        
        if (!medkitState) {
            // The medkit transforms are only read for their positions and are never moved.
            _launcherButtonTransform.anchoredPosition = _medkitButtonTransform.anchoredPosition;
            _launcherRowTransform.anchoredPosition = _medkitRowTransform.anchoredPosition;
        }
        
        else {
            _launcherButtonTransform.anchoredPosition = _launcherButtonPosition;
            _launcherRowTransform.anchoredPosition = _launcherRowPosition;
        }
    }

}
}
