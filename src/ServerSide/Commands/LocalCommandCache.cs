/*
 * Keeps commands on the device in PlayerPrefs so they can be sent again later, as one JSON list of
 * Base64-encoded AMF commands per event name. Cache stores a command and returns its encoded form,
 * which RemoveCachedCommand needs to drop that one entry. SendCachedCommands replays the groups
 * one after another in the order of GameCommandBase.AbleForCachingCommands. Each entry is decoded,
 * rebuilt through CreateWithAmf and sent, and each send waits for a reply before the next one
 * starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Common;
using AmfData;
using Network;
using Newtonsoft.Json;
using RSG;
using UnityEngine;

namespace ServerSide.Commands
{
    public static class LocalCommandCache
    {
        private const string PREFS_LOCAL_COMMAND_CACHE = "LocalCommandCache.LocalCommandCache";
        
        public static string Cache(GameCommandBase command, bool clearPrevCommands = false)
        {
            using (var stream = new MemoryStream(512))
            {
                command.Write(stream);
                var encodedCommand = Convert.ToBase64String(stream.ToArray());
                var cacheKey = GetCommandCacheKey(command.CommandEvent);
                var json = PlayerPrefs.GetString(cacheKey);
                // A missing key gives an empty string, which deserializes to null, so the list
                // then starts empty.
                var cachedCommands = JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();

                // With clearPrevCommands, only the new command remains cached for this event.
                if (clearPrevCommands)
                {
                    cachedCommands.Clear();
                }

                cachedCommands.AddUnique(encodedCommand);
                PlayerPrefs.SetString(cacheKey, JsonConvert.SerializeObject(cachedCommands));
                PlayerPrefs.Save();
                // The encoded string is the handle that RemoveCachedCommand matches against.
                return encodedCommand;
            }
        }

        public static void RemoveCachedCommand(string commandName, string encodedCommand)
        {
            var cacheKey = GetCommandCacheKey(commandName);
            var json = PlayerPrefs.GetString(cacheKey);
            var commandCache = JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
            commandCache.RemoveAll(item => item == encodedCommand);
            
            PlayerPrefs.SetString(cacheKey, JsonConvert.SerializeObject(commandCache));
            PlayerPrefs.Save();
        }

        public static IPromise SendCachedCommands()
        {
            // Each group is appended to one chain that starts resolved, so groups run strictly one
            // after another.
            IPromise promise = Promise.Resolved();

            foreach (var commandName in GameCommandBase.AbleForCachingCommands)
            {
                // After a group finishes, its whole key is deleted, including entries that were
                // skipped as undecodable or unknown.
                promise = promise
                    .Then(() => SendCachedCommandGroup(commandName))
                    .Then(() => RemoveCachedCommandGroup(commandName));
            }

            return promise;
        }

        public static void RemoveCachedCommandGroup(string commandEvent)
        {
            PlayerPrefs.DeleteKey(GetCommandCacheKey(commandEvent));
            PlayerPrefs.Save();
        }

        private static IPromise SendCachedCommandGroup(string commandName)
        {
            IPromise cachedCommandGroupPromise = Promise.Resolved();
            
            var json = PlayerPrefs.GetString(GetCommandCacheKey(commandName));

            // With no key or an empty list, the group resolves at once.
            if (json.IsEmpty())
            {
                return cachedCommandGroupPromise;
            }

            var commandCache = JsonConvert.DeserializeObject<List<string>>(json);

            if (commandCache.IsEmpty())
            {
                return cachedCommandGroupPromise;
            }
            
            // The chain is built from the list as read now, so entries cached after this point are
            // not sent by it, though the group's key is still deleted afterwards.
            foreach (var encodedCommand in commandCache)
            {
                var commandAmf = GetCachedCommandAmf(encodedCommand);

                // Entries that do not decode to a CMixArray, or whose event has no case in
                // CreateWithAmf, are skipped here and are not removed one by one.
                if (commandAmf == null)
                {
                    continue;
                }
                
                var command = GameCommandBase.CreateWithAmf(commandName, commandAmf);

                if (command == null)
                {
                    continue;
                }
                
                // Each entry is removed right after its send completes, so if the chain stops
                // partway only the unsent entries remain.
                cachedCommandGroupPromise = cachedCommandGroupPromise
                    .Then(() => SendCachedCommand(command))
                    .Then(() => RemoveCachedCommand(commandName, encodedCommand));
            }

            return cachedCommandGroupPromise;
        }
        
        private static IPromise SendCachedCommand(GameCommandBase command)
        {
            // If a command with the same event is already queued on AuthServer, this one is not
            // sent, counts as done, and is then removed from the cache.
            if (AuthServer.Get().HasCommandInQueue(command.CommandEvent))
            {
                return Promise.Resolved();
            }
            
            var waitForServerResponse = new Promise();
            
            command.OnSuccess = data =>
            {
                waitForServerResponse.Resolve();
            };
            
            // Errors are logged but still resolve the promise, so one failed command does not stop
            // the chain, and it is removed like a successful one.
            command.OnError = error =>
            {
                Debug.LogError(error);
                waitForServerResponse.Resolve();
            };
            
            // The promise stays pending until OnSuccess or OnError fires for this send.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            
            return waitForServerResponse;
        }
        
        /// <summary>
        /// Reverses Cache: Base64 to bytes, then AMF3 to an object; anything other than a CMixArray
        /// returns null.
        /// </summary>
        private static CMixArray GetCachedCommandAmf(string encodedCommand)
        {
            var bytes = Convert.FromBase64String(encodedCommand);
            return CAmf3Helper.GetObject(bytes) as CMixArray;
        }

        private static string GetCommandCacheKey(string commandEventName)
        {
            // Example key: LocalCommandCache.LocalCommandCache_finishFight.
            return Utils.F("{0}_{1}", PREFS_LOCAL_COMMAND_CACHE, commandEventName);
        }
    }
}
