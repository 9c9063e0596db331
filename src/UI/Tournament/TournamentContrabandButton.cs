using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Tournament
{
    /// <summary>
    /// Button of the tournament view that opens the contraband store.
    /// </summary>
    public class TournamentContrabandButton : MonoBehaviour
    {
        public void Init()
        {
            gameObject.SetActive(true);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            UIManager.OpenScreen(ScreenType.ContrabandStore, Utils.WrapToContext(false));
        }
    }
}
