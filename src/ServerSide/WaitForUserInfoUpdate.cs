/*
 * A coroutine yield that keeps waiting until AuthServer reports a user-info update later than this
 * instruction's creation time. It stops at once when no AuthServer exists. CreateEnumerator runs
 * an action after that update.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ServerSide
{
    public class WaitForUserInfoUpdate : CustomYieldInstruction
    {
        private readonly DateTime _createTime;
        private AuthServer _authServer;

        public WaitForUserInfoUpdate()
        {
            _createTime = DateTime.Now;
        }

        public override bool keepWaiting
        {
            get
            {
                return GetAuthServer() != null && _createTime >= GetAuthServer().LastUserInfoUpdateTime;
            }
        }

        private AuthServer GetAuthServer()
        {
            // The server is cached once found; a null result is looked up again on the next check.
            return _authServer ?? (_authServer = AuthServer.Get());
        }

        public static IEnumerator CreateEnumerator(Action action)
        {
            yield return new WaitForUserInfoUpdate();
            action.Invoke();
        }
    }
}
