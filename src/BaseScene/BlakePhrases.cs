/*
 * Asks, over the main command stream, for an item's upgrade or evolve phrase to be played, and
 * returns a handle that stops it. The handle starts with an empty inner disposable. Whatever
 * handles the command can set InnerDisposable, and disposing the returned handle disposes that
 * value.
 */
using System;
using ServerData;
using Yarx;

namespace BaseScene
{
    public static class BlakePhrases
    {
        public static IDisposable PlayUpgradePhrase(Item item)
        {
            return PlayPhrase("SoundManager.PlayUpgradePhrase", item);
        }

        public static IDisposable PlayEvolvePhrase(Item item)
        {
            return PlayPhrase("SoundManager.PlayEvolvePhrase", item);
        }

        private static IDisposable PlayPhrase(string eventTypeName, Item item)
        {
            IControllablePlayback playback = new ControllablePlayback();
            // The playback object travels with the item so the handler can attach its own
            // disposable; if none does, disposing the handle does nothing.
            CommandsStreams.Main.OnNext(eventTypeName, item, playback);
            return playback;
        }

        private sealed class ControllablePlayback : IControllablePlayback
        {
            public ControllablePlayback()
            {
                InnerDisposable = Disposable.Empty;
            }

            public void Dispose()
            {
                InnerDisposable.Dispose();
            }

            public IDisposable InnerDisposable { private get; set; }
        }
    }
}
