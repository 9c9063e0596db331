/*
 * Hands out increasing ids over the command stream. IdController answers each "IdHelper.GetNextId"
 * request by incrementing its counter and passing the result to the callback, so the first id is
 * 1. IdHelper.GetNextId returns whatever the callback captured during OnNext, which stays 0 if no
 * controller answered.
 */
using System;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Subjects;

namespace Network.Waves
{
    public class IdController : IDisposable
    {
        public const string EVENT_GET_NEXT_ID = "IdHelper.GetNextId";

        private int _lastId;

        private CompositeDisposable _subscription;

        public IdController()
        {
            _subscription = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<int>>(EVENT_GET_NEXT_ID, OnGetNextId)
            };
        }

        private void OnGetNextId(Action<int> setId)
        {
            ++_lastId;

            setId(_lastId);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }
    }

    public static class IdHelper
    {
        public static int GetNextId()
        {
            var nextId = 0;
            CommandsStreams.Main.OnNext<Action<int>>("IdHelper.GetNextId", value =>
            {
                nextId = value;
            });
            return nextId;
        }
    }
}
