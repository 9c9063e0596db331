/*
 * On click, collects reactor resources if the reactor's fill fraction reaches a minimum; otherwise
 * it opens the reactor screen and plays the open-reactor sound.
 */
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI
{
    public class OpenReactor : OpenScreenOnClick
    {
        [SerializeField]
        [Tooltip("Минимальное необходимое значение для сбора (если меньше, то его будем открывать реактор)")]
        private float _minimumToCollect = 0.01f;

        protected override void PerformClickAction()
        {
            ReactorInfo reactor = UserInfo.GetUserInfo().Buildings.ReactorController.Reactor;
            // The cast avoids integer division. With capacity 200, a count of 3 gives 0.015, which
            // meets the 0.01 minimum and collects; a count of 1 gives 0.005, which opens the
            // screen.
            var collected = (float) reactor.GetCollectedCount() / reactor.ReactorSettings.Capacity;

            if (collected >= _minimumToCollect)
            {
                CommandsStreams.Main.OnNext("ReactorEvents.CollectResources");
            }
            else
            {
                OpenScreen();
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction",
                    BaseScene.SoundManager.ActionE.OpenReactor);
            }
        }
    }
}
