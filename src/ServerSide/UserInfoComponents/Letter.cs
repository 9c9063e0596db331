/*
 * Models one inbox letter with optional bonuses and audio. Server dictionaries go through Update,
 * which takes title, text, image, link, order and audio from the matching News entry in storage
 * when there is one, and from the dictionary's own fields otherwise. The other constructor copies
 * the same fields straight from a News object. Both paths build AudioUrl from the GAME_AUDIO_URL
 * environment variable, or a built-in host, plus the audio file path. Letters sort by Order and
 * then newest start first, and they compare equal by Id alone.
 */
using Assets.Scripts.Common;
using ServerData;
using System;
using System.Collections.Generic;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class Letter : IComparable<Letter>, IEquatable<Letter>
    {
        /// <summary>
        /// Update casts the integer "type" directly, so a number outside these four still becomes a
        /// TypeE value.
        /// </summary>
        public enum TypeE
        {
            Common = 0,
            MineExhaused = 1,
            MineAlmostExhaused = 2,
            ChestEvent = 3,
        }

        public string Id;
        public TypeE Type;


        public List<Bonus> Bonuses = new List<Bonus>();
        /// <summary>
        /// Reactive so views can follow read and bonus state; Update pushes both flags on every
        /// call.
        /// </summary>
        public readonly UnityBehavior<bool> IsRead = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<bool> IsBonusGiven = new UnityBehavior<bool>(false);

        public Letter()
        {
        }

        /// <summary>
        /// Keeps the given id; every other field comes from Update.
        /// </summary>
        public Letter(string id, ServerData.Storage storage, Dictionary<string, object> data)
        {
            Id = id;
            Update(storage, data);
        }
        
        public Letter(ServerData.News news, List<ServerData.Bonus> bonus, DateTime startTime, DateTime endTime)
        {
            Id = news.Id.ToString();
            Title = news.Title;
            Text = news.Text;
            Image = news.Image;
            Link = news.Link;
            // Stores the caller's list by reference, so later changes to that list, or a later
            // Update clearing Bonuses, affect both.
            Bonuses = bonus;
            Order  = news.Order;
            DeleteAfterReading = news.DeleteAfterReading;
            DateStart = TimeManager.Get().Now;
            DateEnd = endTime;
            DateStart = startTime;
            HideExpirationDate = news.HideExpirationDate;
            IsStatic = news.IsStatic;

            Audiofiles audiofile = news.AudioUrl;
            if (audiofile != null)
            {
                string FAAS_AUDIO_HOST_IP = Environment.GetEnvironmentVariable("GAME_AUDIO_URL") ?? "http://audio-host.example/";
                // Joins the host and the file path, then replaces every "shr.new" in the result
                // with "shr".
                AudioUrl = (FAAS_AUDIO_HOST_IP + audiofile.File).Replace("shr.new", "shr");
            }
        }

        public string Title { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string AudioUrl { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public int Order { get; set; }
        public bool DeleteAfterReading { get; set; }
        public bool IsLocal { get; set; }
        public bool HideExpirationDate { get; private set; }
        public bool IsStatic { get; private set; }
        public int NewsId { get; private set; }


        // Устанавливает дополнительные параметры, которые передаются с Записью в сообщение
        public Dictionary<string, int> CustomData { get; set; }


        /// <summary>
        /// Rebuilds Bonuses from scratch on each call, so repeated updates do not duplicate
        /// entries. Dates, DeleteAfterReading, read and bonusGiven always come from the dictionary,
        /// whichever branch supplies the text.
        /// </summary>
        public void Update(ServerData.Storage storage, Dictionary<string, object> data)
        {
            Bonuses.Clear();

            var bonusData = JsonUtils.JsonGetDict("bonus", data);
            foreach (var bonus in bonusData)
            {
                Bonuses.Add(new Bonus(storage, JsonUtils.CastToDictonary(bonus.Value)));
            }


            // A missing "newsId" reads as -1, and the id is stored even when no News entry matches
            // it.
            var newsId = JsonUtils.JsonGetInt("newsId", data, -1);
            NewsId = newsId;
            Type = (TypeE)JsonUtils.JsonGetInt("type", data, 0);
            // A null result sends the text fields to the dictionary branch below.
            ServerData.News news = storage.News.GetValueAlways(newsId);

            Audiofiles audiofile = null;

            if (news != null)
            {
                Title = news.Title;
                Text = news.Text;
                Image = news.Image;
                Link = news.Link;
                Order = news.Order;
                // Only this branch sets HideExpirationDate and IsStatic; the dictionary branch
                // leaves their earlier values in place.
                HideExpirationDate = news.HideExpirationDate;
                IsStatic = news.IsStatic;
                audiofile = news.AudioUrl;
            }
            else
            {
                Title = JsonUtils.JsonGetString("title", data);
                Text = JsonUtils.JsonGetString("text", data);
                Image = JsonUtils.JsonGetString("image", data);
                Link = JsonUtils.JsonGetString("link", data);
                // Letters built from the dictionary name their audio by code, which is looked up
                // among the storage audio files.
                string auidoCode = JsonUtils.JsonGetString("audio", data);
                if (auidoCode.IsNonEmpty())
                {
                    audiofile = storage.Audiofiles.FindValue((audio) => audio.Code == auidoCode);
                }
            }

            // When no audio file is found, AudioUrl keeps whatever value it had before.
            if (audiofile != null)
            {
                string FAAS_AUDIO_HOST_IP = Environment.GetEnvironmentVariable("GAME_AUDIO_URL") ?? "http://audio-host.example/";
                AudioUrl = (FAAS_AUDIO_HOST_IP + audiofile.File).Replace("shr.new", "shr");
            }

            // "date_start" and "date_end" are Unix times converted by Utils.CreateFromUnixTime.
            DateStart = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("date_start", data));
            DateEnd = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("date_end", data));
            DeleteAfterReading = JsonUtils.JsonGetBool("deleteAfterReading", data);
            IsRead.OnNext(JsonUtils.JsonGetBool("read", data));
            IsBonusGiven.OnNext(JsonUtils.JsonGetBool("bonusGiven", data));
        }
        
        /// <summary>
        /// Sorts by ascending Order, then by descending DateStart. With equal Order, a letter that
        /// starts later sorts before one that starts earlier.
        /// </summary>
        public int CompareTo(Letter other)
        {
            int order = Order.CompareTo(other.Order);
            return order != 0 ? order : other.DateStart.CompareTo(DateStart);
        }

        /// <summary>
        /// Only Id decides equality, so two instances with the same Id but different text are
        /// equal.
        /// </summary>
        public bool Equals(Letter other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Id.Equals(other.Id);
        }
    }
}
