/*
 * Simulates a player in a test fight by toggling fire on and off at random, checked once every
 * actionTime seconds of game time.
 */
using Network;
using ServerSide.Time;
using UnityEngine;

namespace Tools.NetworkTest
{
    public class UNetClientBehaviour
    {
        private float _timer;
        private float _actionTime;

        private bool _isFiring;
        private MoveData.Direction _direction;

        private UNetClient _client;

        public UNetClientBehaviour(float actionTime, UNetClient client)
        {
            _actionTime = actionTime;
            _client = client;
        }

        public void Update()
        {
            // _timer starts at 0, so the first Update acts at once. With actionTime 1 and steps of
            // 0.3, the timer goes 1, 0.7, 0.4, 0.1, -0.2, and the next Update acts again.
            if(_timer <= 0)
            {
                ChangeAction();
                _timer = _actionTime;
            }
            else
            {
                _timer -= GameTime.DeltaTime;
            }
        }

        private void ChangeAction()
        {
            if(Random.value > 0.5f)
            {
                _isFiring = !_isFiring;
                _client.Send(1039, FireData.Create(_isFiring));
            }
        }
    }
}
