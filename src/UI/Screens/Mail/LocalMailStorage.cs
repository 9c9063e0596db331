/*
 * Keeps locally created letters as one JSON list under a single PlayerPrefs key. Every method
 * reads and deserializes the whole list, changes it, and writes it back. A null result from
 * deserialization is treated as an empty list. Changes made through AddLetter, Read and Flush are
 * announced on the main command stream with EVENT_CHANGED, while GetLetters saves its pruning of
 * expired letters without an event.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ServerData;
using Newtonsoft.Json;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Mail {
    public class LocalMailStorage {
        public const string EVENT_CHANGED = "LocalMailStorage.EventChanged";

        public const string KEY_LIST = "LocalMailStorage.KEY_LIST";

        public static List<Letter> GetLetters() {
            string rawData = PlayerPrefs.GetString(KEY_LIST);
            List<Letter> result = JsonConvert.DeserializeObject<List<Letter>>(rawData) ??
                new List<Letter>();
            // Drops letters whose DateEnd has passed and saves only when something was removed, so
            // a plain read does not rewrite the stored text.
            int count = result.RemoveAll(letter => letter.DateEnd < DateTime.Now);
            if (count > 0) {
                rawData = JsonConvert.SerializeObject(result);
                PlayerPrefs.SetString(KEY_LIST, rawData);
            }
            return result;
        }
        
        public static void AddLetter(Letter letter) {
            string rawData = PlayerPrefs.GetString(KEY_LIST);
            List<Letter> result = JsonConvert.DeserializeObject<List<Letter>>(rawData) ?? new List<Letter>();
            result.Add(letter);
            rawData = JsonConvert.SerializeObject(result);
            PlayerPrefs.SetString(KEY_LIST, rawData);
            CommandsStreams.Main.OnNext(EVENT_CHANGED);
        }

        public static void Read(Letter letter) {
            string rawData = PlayerPrefs.GetString(KEY_LIST);
            List<Letter> result = JsonConvert.DeserializeObject<List<Letter>>(rawData) ?? new List<Letter>();
            // Replaces any stored copy with the same Id by this letter with IsRead set, so the
            // saved entry keeps the read flag; the letter is appended to the end of the list.
            result.RemoveAll(letterInfo => letterInfo.Id == letter.Id);
            letter.IsRead.OnNext(true);
            result.Add(letter);
            rawData = JsonConvert.SerializeObject(result);
            PlayerPrefs.SetString(KEY_LIST, rawData);
            CommandsStreams.Main.OnNext(EVENT_CHANGED);
        }

        /// <summary>
        /// Builds a local mine letter that expires after the given number of hours but does not
        /// store it; pass the result to AddLetter to keep it.
        /// </summary>
        public static Letter CreateMineLetter(int hours, Letter.TypeE letterType, int code, int resourceRest = 0, int percent = 0, int minePointId = 0) {
            Storage storage = Storage.GetStorage();
            string titleKey = letterType == Letter.TypeE.MineAlmostExhaused
                ? "MailTitle_MineEndedSoon"
                : "MailTitle_MineEnded";

            // The Id is a random whole number from 10000 to 99998, stored as text; mineMoneyCode
            // is always present in CustomData.
            Letter resultLetter = new Letter {
                DateStart = DateTime.Now,
                DateEnd = DateTime.Now.AddHours(hours),
                DeleteAfterReading = false,
                Id = Mathf.RoundToInt(UnityEngine.Random.Range(10000, 99999)).ToString(),
                Title = storage.GetPhrase(titleKey),
                IsLocal = true,
                Type = letterType,
                CustomData = new System.Collections.Generic.Dictionary<string, int>{
                    {"mineMoneyCode", code},
                }
            };
            // Optional values are added only when positive, so a zero leaves the key out entirely.
            if(resourceRest > 0) 
                resultLetter.CustomData.Add("mineMoneyCount", resourceRest);
            if(percent > 0) 
                resultLetter.CustomData.Add("mineMoneyPercent", percent);
            if (minePointId > 0)
                resultLetter.CustomData.Add("minePointId", minePointId);
            return resultLetter;
        }

        public static void Flush() {
            PlayerPrefs.SetString(KEY_LIST, String.Empty);
            CommandsStreams.Main.OnNext(EVENT_CHANGED);
        }
    }
}
