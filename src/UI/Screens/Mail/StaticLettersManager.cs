using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Mail
{
    /// <summary>
    /// Tracks which static news letters were read. Read ids are kept in PlayerPrefs as a JSON list
    /// of string ids.
    /// </summary>
    public static class StaticLettersManager
    {
        private const string READ_LETTERS_KEY = "StaticLettersManager.ReadLetters";
        /// <summary>
        /// Loaded once in the static constructor. Afterwards, only this in-memory list is changed
        /// and saved.
        /// </summary>
        private static readonly List<string> _readLetters;
        
        static StaticLettersManager()
        {
            _readLetters = Load();
        }

        private static IEnumerable<News> FilteredNews
        {
            get
            {
                var storage = Storage.GetStorage();
                var userInfo = UserInfo.GetUserInfo();

                // News is shown only if it is static, not expired by local clock, and all its
                // restrictions are met by the user.
                var filteredNews = from news in storage.News.Values
                    where news.IsStatic
                    where news.DateEnd >= DateTime.Now
                    where userInfo.GetFailedCondition(news.Restrictions) == null
                    select news;
			
                return filteredNews;
            }
        }

        public static bool HasUnreadLetters()
        {
            return FilteredNews.Any(news => !_readLetters.Contains(news.Id.ToString()));
        }

        public static IEnumerable<Letter> GetAvailableLetters()
        {
            // Delete-after-reading news disappears once its id is in the read list. Other news
            // stays visible, marked read.
            var filteredNews = from news in FilteredNews
                where !news.DeleteAfterReading ||
                      (news.DeleteAfterReading && !_readLetters.Contains(news.Id.ToString()))
                select news;
			
            var letters = filteredNews.Select(news =>
            {
                var letter = new Letter(news, news.Bonus, news.DateStart, news.DateEnd);
                letter.IsRead.OnNext(_readLetters.Contains(news.Id.ToString()));
                return letter;
            });
			
            return letters;
        }

        /// <summary>
        /// The read is saved locally and marked on the letter before the server command is sent. A
        /// failed command does not undo it.
        /// </summary>
        public static void ReadLetter(Letter letter, int openTime, int closeTime, float progress)
        {
            if (_readLetters.Contains(letter.Id))
            {
                return;
            }
		
            letter.IsRead.OnNext(true);
            _readLetters.Add(letter.Id);
            Save(_readLetters);

            var id = -1;

            // A non-numeric id leaves id as 0, since TryParse writes 0 on failure.
            Int32.TryParse(letter.Id, out id);
		
            var readStaticLetterCommand = new ReadStaticLetterCommand(id, openTime, closeTime, progress)
            {
                OnSuccess = _ => { },
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", readStaticLetterCommand);
        }

        private static List<string> Load()
        {
            var json = PlayerPrefs.GetString(READ_LETTERS_KEY);
            // When the key is missing, GetString returns an empty string and deserialization
            // yields null, so an empty list is used.
            return JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
        }

        private static void Save(List<string> readLetters)
        {
            var json = JsonConvert.SerializeObject(readLetters);
            PlayerPrefs.SetString(READ_LETTERS_KEY, json);
        }
    }
}
