/*
 * Holds a duel task's display state as two observable values. Initialize fills the title from the
 * task settings, and the complete-duel-task command on the main stream sets IsCompleted to true.
 * Nothing here sets completion back to false, and Dispose drops the subscription.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerData;
using Yarx.Subjects;

namespace Duel
{
    public class ClientDuelTask : IDisposable
    {
        private IDisposable _subscriptions;

        public ClientDuelTask()
        {
            Title = new UnityBehavior<string>(string.Empty);
            IsCompleted = new UnityBehavior<bool>(false);
            _subscriptions = CommandsStreams.Main.Subscribe<CompleteDuelTaskData>("Connector.onCompleteDuelTask",
                _ => { IsCompleted.OnNext(true); });
        }

        public UnityBehavior<string> Title { get; private set; }
        public UnityBehavior<bool> IsCompleted { get; private set; }

        public void Initialize(DuelTasks task)
        {
            // The title is a format string, and its placeholder receives Value1.
            Title.OnNext(task.Title.F(task.Value1));
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
