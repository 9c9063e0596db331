using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Common {
    /// <summary>
    /// Shared helpers: disposing, screen contexts, command-stream queries, time and text
    /// formatting, collections and scene objects.
    /// </summary>
    public static class Utils
    {
        public const string MINUS_CHAR = "\u2212";

        public static readonly DateTime DefaultUtcTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The context of a screen opened with nothing to pass.
        /// </summary>
        public static readonly object EmptyContext = new object[0];

        /// <summary>
        /// Boxes a value so it can be put into a context and found there by its type.
        /// </summary>
        public class Wrapper<T>
        {
            public T Value;

            public Wrapper(T value)
            {
                Value = value;
            }
        }

        public enum Padding
        {
            Left,
            Right,
            Top,
            Bottom
        }

        #region Dispose
        public static void DisposeAndSetNull<T>(ref T disposable) where T : class
        {
            if (disposable != null)
            {
                var toDispose = disposable as IDisposable;
                if (toDispose != null)
                    toDispose.Dispose();
                disposable = null;
            }
        }

        /// <summary>
        /// The extension form cannot clear the caller's field; it only disposes.
        /// </summary>
        public static void DisposeAndSetNull(this IDisposable disposable)
        {
            if (disposable != null)
                disposable.Dispose();
        }

        public static void Dispose(IDisposable disposable)
        {
            if (disposable != null)
                disposable.Dispose();
        }
        #endregion

        #region Context
        /// <summary>
        /// Packs the values into one context; GetFromContext finds each of them by type.
        /// </summary>
        public static object WrapToContext(params object[] values)
        {
            return values;
        }

        public static object WrapToContext(this object first, params object[] rest)
        {
            // The extension form, for value.WrapToContext(); on an array it packs the array's items,
            // as WrapToContext(values) does.
            if (rest.Length == 0 && first is object[])
                return first;

            var values = new object[rest.Length + 1];
            values[0] = first;
            rest.CopyTo(values, 1);
            return values;
        }

        /// <summary>
        /// The context itself when it is a T, else the first packed value that is a T or a live T
        /// (its current value), else the same in a packed InformationPopupContext's context (a popup
        /// item's information screen's), else default.
        /// </summary>
        public static T GetFromContext<T>(this object context)
        {
            T value = default(T);
            GetFromContext(context, ref value);
            return value;
        }

        /// <summary>
        /// Leaves value unchanged and returns false when the context holds no T.
        /// </summary>
        public static bool GetFromContext<T>(this object context, ref T value)
        {
            if (context is T)
            {
                value = (T)context;
                return true;
            }

            var values = context as object[];
            if (values == null)
                return false;

            foreach (var item in values)
            {
                if (item is T)
                {
                    value = (T)item;
                    return true;
                }
                if (item is IUnityReadonlyBehavior<T>)
                {
                    value = ((IUnityReadonlyBehavior<T>)item).CurrentValue;
                    return true;
                }
            }

            var informationPopupContext = values.OfType<global::UI.Screens.Chests.InformationPopupContext>().FirstOrDefault();
            return informationPopupContext != null && GetFromContext(informationPopupContext.Context, ref value);
        }
        #endregion

        #region Streams
        /// <summary>
        /// Asks for a value over a command stream (Main when none is given): the key is sent with a
        /// callback, and the value the last answering subscriber passes is returned; default when
        /// nobody answers.
        /// </summary>
        public static T GetFromStream<T>(string key, CommandSubject stream = null)
        {
            T result = default(T);
            (stream ?? CommandsStreams.Main).OnNext<Action<T>>(key, value => result = value);
            return result;
        }

        /// <summary>
        /// Like GetFromStream, but collects the answers of every subscriber.
        /// </summary>
        public static List<T> GetListFromStream<T>(string key, CommandSubject stream = null)
        {
            var result = new List<T>();
            (stream ?? CommandsStreams.Main).OnNext<Action<T>>(key, value => result.Add(value));
            return result;
        }
        #endregion

        #region Strings
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNonEmpty(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsWebUrl(this string text)
        {
            return text != null && (text.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        public static char LastChar(this string text)
        {
            return text[text.Length - 1];
        }

        /// <summary>
        /// The text without any occurrence of the part.
        /// </summary>
        public static string Remove(this string text, string part)
        {
            return text.Replace(part, string.Empty);
        }

        /// <summary>
        /// Cuts each ending off in turn when the text ends with it.
        /// </summary>
        public static string RemoveEnds(this string text, params string[] ends)
        {
            foreach (var end in ends)
            {
                if (text.EndsWith(end, StringComparison.Ordinal))
                    text = text.Substring(0, text.Length - end.Length);
            }

            return text;
        }

        public static float ToFloat(this string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        public static double ConvertToDouble(this object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static string PercentsToStr(this int percents)
        {
            return percents + "%";
        }

        /// <summary>
        /// A fraction as whole percents: 0.25 gives 25.
        /// </summary>
        public static int ToPercentsInt(this float fraction)
        {
            return Mathf.RoundToInt(fraction * 100f);
        }

        public static bool IsNumber(this char c)
        {
            return c >= '0' && c <= '9';
        }

        public static bool IsLatin(this char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        public static int StringToInt(this string text)
        {
            return text.Length == 0 ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
        }

        public static int ToInt(this string text)
        {
            return StringToInt(text);
        }

        public static int ConvertToInt(this object value)
        {
            return JsonUtils.CastToInt(value);
        }

        public static int CastToInt(this object value)
        {
            return JsonUtils.CastToInt(value);
        }

        public static bool ConvertToBool(object value)
        {
            var text = value as string;
            if (text != null)
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);

            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text before the first separator, or all of it when there is none.
        /// </summary>
        public static string RemoveAfter(string text, char separator)
        {
            var index = text.IndexOf(separator);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The text between the first start marker and the next end marker after it; null when
        /// either is missing.
        /// </summary>
        public static string SubstringBetween(string text, string start, string end)
        {
            var from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
                return null;

            from += start.Length;
            var to = text.IndexOf(end, from, StringComparison.Ordinal);
            if (to < 0)
                return null;

            return text.Substring(from, to - from);
        }

        public static string GetSeq<T>(IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items.Select(item => Convert.ToString(item)).ToArray());
        }

        public static string AddParam(this object message, params object[] values)
        {
            var sb = new StringBuilder(Convert.ToString(message));
            foreach (var value in values)
            {
                sb.Append(' ');
                sb.Append(ToLogString(value));
            }

            return sb.ToString();
        }

        public static string CamelCase(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder();
            var upper = true;
            foreach (var c in text)
            {
                if (c == '_' || c == ' ' || c == '-')
                {
                    upper = true;
                    continue;
                }

                sb.Append(upper ? char.ToUpperInvariant(c) : c);
                upper = false;
            }

            return sb.ToString();
        }

        public static string ToLowerCamelCase(this string text)
        {
            var camelCase = CamelCase(text);
            if (string.IsNullOrEmpty(camelCase))
                return camelCase;

            return char.ToLowerInvariant(camelCase[0]) + camelCase.Substring(1);
        }

        private static readonly string[] CyrillicToLatin =
        {
            "a", "b", "v", "g", "d", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f",
            "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya"
        };

        /// <summary>
        /// Spells Russian letters in Latin ones; other characters stay as they are.
        /// </summary>
        public static string Transliterate(this string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                var lower = char.ToLowerInvariant(c);
                string latin = null;
                if (lower >= '\u0430' && lower <= '\u044f')
                    latin = CyrillicToLatin[lower - '\u0430'];
                else if (lower == '\u0451')
                    latin = "e";

                if (latin == null)
                {
                    sb.Append(c);
                }
                else if (latin.Length > 0)
                {
                    sb.Append(char.IsUpper(c) ? char.ToUpperInvariant(latin[0]) + latin.Substring(1) : latin);
                }
            }

            return sb.ToString();
        }
        #endregion

        #region Log
        private static readonly DateTime StartTime = DateTime.Now;
        private static DateTime _lastSampleTime = DateTime.Now;

        private static string ToLogString(object value)
        {
            if (value == null)
                return "null";

            if (value is string)
                return (string)value;

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                var items = new List<string>();
                foreach (var item in enumerable)
                {
                    items.Add(ToLogString(item));
                }

                return "[" + string.Join(", ", items.ToArray()) + "]";
            }

            return value.ToString();
        }

        private static string Join(object[] args)
        {
            return string.Join(" ", args.Select(ToLogString).ToArray());
        }

        public static string GetLogWithTime(string message)
        {
            return "[" + DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] " + message;
        }

        public static void Log(params object[] args)
        {
            UnityEngine.Debug.Log(Join(args));
        }

        public static void LogForce(params object[] args)
        {
            UnityEngine.Debug.Log(Join(args));
        }

        public static void LogEr(params object[] args)
        {
            UnityEngine.Debug.LogError(Join(args));
        }

        public static void CLog(params object[] args)
        {
            UnityEngine.Debug.Log(Join(args));
        }

        public static void CLogBlue(params object[] args)
        {
            UnityEngine.Debug.Log("<color=blue>" + Join(args) + "</color>");
        }

        public static void CLogYel(params object[] args)
        {
            UnityEngine.Debug.Log("<color=yellow>" + Join(args) + "</color>");
        }

        public static void PrintSeq<T>(IEnumerable<T> items, string separator)
        {
            UnityEngine.Debug.Log(GetSeq(items, separator));
        }

        /// <summary>
        /// Logs the label with the time since start and since the previous sample.
        /// </summary>
        public static void SampleTime(string label)
        {
            var now = DateTime.Now;
            UnityEngine.Debug.Log(F("{0}: {1:F3}s (+{2:F3}s)", label, (now - StartTime).TotalSeconds,
                (now - _lastSampleTime).TotalSeconds));
            _lastSampleTime = now;
        }

        public static void DoNothing()
        {
        }
        #endregion

        #region Time
        public static DateTime CreateFromUnixTime(this double seconds)
        {
            return DefaultUtcTime.AddSeconds(seconds);
        }

        public static DateTime CreateFromUnixTime(this long seconds)
        {
            return DefaultUtcTime.AddSeconds(seconds);
        }

        public static DateTime CreateFromUnixTime(this int seconds)
        {
            return DefaultUtcTime.AddSeconds(seconds);
        }

        /// <summary>
        /// Seconds since 1970 of the time as it is, whatever its kind.
        /// </summary>
        public static int GetUnixTimeStamp(this DateTime time)
        {
            return (int)TotalSeconds(time);
        }

        public static long GetUnixTimeStampUtc(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - DefaultUtcTime).TotalSeconds;
        }

        public static double TotalSeconds(this DateTime time)
        {
            return (new DateTime(time.Ticks, DateTimeKind.Utc) - DefaultUtcTime).TotalSeconds;
        }

        /// <summary>
        /// Offset of the local time zone from UTC, in seconds.
        /// </summary>
        public static int GetTimezoneOffset()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
        }

        /// <summary>
        /// Counts the timer down: Active while time is left, Completed on the step that uses it
        /// up, Expired afterwards.
        /// </summary>
        public static global::Common.TimerState UpdateTimer(ref float timer, float deltaTime)
        {
            if (timer <= 0f)
                return global::Common.TimerState.Expired;

            timer -= deltaTime;
            return timer > 0f ? global::Common.TimerState.Active : global::Common.TimerState.Completed;
        }

        /// <summary>
        /// Rounds up to whole seconds.
        /// </summary>
        public static TimeSpan CeilSeconds(this TimeSpan time)
        {
            return TimeSpan.FromSeconds(Math.Ceiling(time.TotalSeconds));
        }

        public static string ToHoursMinutesTimerString(this TimeSpan time)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            return F("{0:00}:{1:00}", (int)time.TotalHours, time.Minutes);
        }

        public static string ToHoursMinutesSecondsTimerString(this TimeSpan time)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            return F("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public static string ToDaysTimerString(this TimeSpan time)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            return time.Days > 0
                ? F("{0}d {1:00}:{2:00}", time.Days, time.Hours, time.Minutes)
                : ToHoursMinutesSecondsTimerString(time);
        }

        public static string ToPremiumDaysString(this TimeSpan time)
        {
            return ToPremiumDaysString(time.TotalSeconds);
        }

        public static string ToDaysHoursMinutesTimerString(this TimeSpan time)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            return F("{0}d {1:00}:{2:00}", time.Days, time.Hours, time.Minutes);
        }

        public static string ToPremiumDaysString(this double seconds)
        {
            return F("{0}d", (int)Math.Ceiling(TimeSpan.FromSeconds(seconds).TotalDays));
        }

        /// <summary>
        /// The two largest units ("1d 5h", "3m 20s") in short format, else days and a clock
        /// ("1d 05:03:20", "05:03:20").
        /// </summary>
        public static string ToGameString(this TimeSpan time, bool shortFormat = true)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            if (!shortFormat)
            {
                return time.Days > 0
                    ? F("{0}d {1:00}:{2:00}:{3:00}", time.Days, time.Hours, time.Minutes, time.Seconds)
                    : ToHoursMinutesSecondsTimerString(time);
            }

            if (time.Days > 0)
                return F("{0}d {1}h", time.Days, time.Hours);
            if (time.Hours > 0)
                return F("{0}h {1}m", time.Hours, time.Minutes);
            if (time.Minutes > 0)
                return F("{0}m {1}s", time.Minutes, time.Seconds);
            return F("{0}s", time.Seconds);
        }

        public static string ToGameString(this DateTime time)
        {
            return time.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the largest unit, or the two largest when withSecondUnit is set.
        /// </summary>
        public static string ToAdaptiveString(this TimeSpan time, bool withSecondUnit = true)
        {
            if (withSecondUnit)
                return ToGameString(time, true);

            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            if (time.Days > 0)
                return F("{0}d", time.Days);
            if (time.Hours > 0)
                return F("{0}h", time.Hours);
            if (time.Minutes > 0)
                return F("{0}m", time.Minutes);
            return F("{0}s", time.Seconds);
        }
        #endregion

        #region Numbers
        public static bool InRange(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The value for the level on a straight line from min at level 0 to max at maxLevel.
        /// </summary>
        public static float Interpolate(this float min, float max, int level, int maxLevel)
        {
            if (maxLevel <= 0)
                return min;

            return Mathf.Lerp(min, max, (float)level / maxLevel);
        }

        public static bool InRange(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public static bool InRange(this int value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public static float Abs(this float value)
        {
            return Mathf.Abs(value);
        }

        public static bool Near(int a, int b, int tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>
        /// percent of value, with percent given in hundreds.
        /// </summary>
        public static float GetPercent(float value, float percent)
        {
            return value * percent / 100f;
        }

        public static int CompareByOrderFromSmallToBig(int order1, int order2)
        {
            return order1.CompareTo(order2);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            var temp = a;
            a = b;
            b = temp;
        }

        public static int GetEnumCount<T>()
        {
            return Enum.GetValues(typeof(T)).Length;
        }

        public static bool Less(RaycastHit a, RaycastHit b)
        {
            return a.distance < b.distance;
        }
        #endregion

        #region Collections
        public static TValue GetValueAlways<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue = default(TValue))
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The value under the key; a missing key is logged, naming info, and gives default.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, string info = null)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
                Debug.LogError(F("Can't GetValue {0} with key {1}", info, key));

            return value;
        }

        /// <summary>
        /// The value under the key; a new one is stored and returned when the key is missing.
        /// </summary>
        public static TValue GetValueOrCreateNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            TValue value;
            if (dictionary.TryGetValue(key, out value))
                return value;

            value = new TValue();
            dictionary.Add(key, value);
            return value;
        }

        /// <summary>
        /// The value under the key; newValue is stored and returned when the key is missing.
        /// </summary>
        public static TValue GetValueOrCreateNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue newValue)
        {
            TValue value;
            if (dictionary.TryGetValue(key, out value))
                return value;

            dictionary.Add(key, newValue);
            return newValue;
        }

        /// <summary>
        /// Adds the key with the default value unless it is there.
        /// </summary>
        public static void AddNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, default(TValue));
        }

        public static void IncValue<TKey>(this IDictionary<TKey, int> dictionary, TKey key)
        {
            AddValue(dictionary, key, 1);
        }

        /// <summary>
        /// The key of the first value that matches; default when none does.
        /// </summary>
        public static TKey FindKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            foreach (var pair in dictionary)
            {
                if (predicate(pair.Value))
                    return pair.Key;
            }

            return default(TKey);
        }

        public static void SetValueAlways<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        public static TValue FindValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            foreach (var value in dictionary.Values)
            {
                if (predicate(value))
                    return value;
            }

            return default(TValue);
        }

        public static TValue FirstOrDefaultValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            return FindValue(dictionary, predicate);
        }

        public static TKey FirstOrDefaultKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            foreach (var key in dictionary.Keys)
            {
                return key;
            }

            return default(TKey);
        }

        public static void AddValue<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int value)
        {
            dictionary[key] = GetValueAlways(dictionary, key) + value;
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? null : new Dictionary<TKey, TValue>(dictionary);
        }

        public static List<T> Clone<T>(this List<T> list)
        {
            return list == null ? null : new List<T>(list);
        }

        public static bool IsEmpty<T>(this ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }

        public static void AddUnique<T>(this List<T> items, T item)
        {
            if (!items.Contains(item))
                items.Add(item);
        }

        /// <summary>
        /// Shuffles the list itself and returns it.
        /// </summary>
        public static List<T> ShuffleInPlace<T>(this List<T> items)
        {
            global::Common.ListExtensions.ShuffleInPlace(items);
            return items;
        }

        public static void AddFirst<T>(this List<T> items, T item)
        {
            items.Insert(0, item);
        }

        public static T GetLast<T>(this List<T> items)
        {
            return items.Count > 0 ? items[items.Count - 1] : default(T);
        }

        /// <summary>
        /// The item after the current one, the first after the last; default for an empty list.
        /// </summary>
        public static T FindNext<T>(this List<T> items, T current)
        {
            if (items.Count == 0)
                return default(T);

            return items[(items.IndexOf(current) + 1) % items.Count];
        }

        /// <summary>
        /// The item before the current one, the last before the first; default for an empty list.
        /// </summary>
        public static T FindPrev<T>(this List<T> items, T current)
        {
            if (items.Count == 0)
                return default(T);

            var index = items.IndexOf(current);
            return items[(index <= 0 ? items.Count : index) - 1];
        }

        /// <summary>
        /// The first item with the smallest key, with that key; default ones for no items.
        /// </summary>
        public static KeyValuePair<T, TKey> FindMinPair<T, TKey>(this IEnumerable<T> items, Func<T, TKey> getKey)
            where TKey : IComparable<TKey>
        {
            var result = GetMinBy(items, getKey);
            return new KeyValuePair<T, TKey>(result, result == null ? default(TKey) : getKey(result));
        }

        public static int IndexOf<T>(T[] items, T item)
        {
            return Array.IndexOf(items, item);
        }

        /// <summary>
        /// The index of the first item that matches; -1 when none does.
        /// </summary>
        public static int IndexOf<T>(this IList<T> items, Func<T, bool> match)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (match(items[i]))
                    return i;
            }

            return -1;
        }

        public static bool Contains<T>(T[] items, T item)
        {
            return Array.IndexOf(items, item) >= 0;
        }

        public static bool IsOneOf<T>(this T value, params T[] values)
        {
            return Contains(values, value);
        }

        public static T Find<T>(this T[] items, Predicate<T> match)
        {
            return Array.Find(items, match);
        }

        /// <summary>
        /// Sets every item to the value and returns the same array.
        /// </summary>
        public static T[] Fill<T>(this T[] items, T value)
        {
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = value;
            }

            return items;
        }

        /// <summary>
        /// Searches the first count items from the last one backwards.
        /// </summary>
        public static T FindLast<T>(T[] items, Func<T, bool> match, int count)
        {
            for (var i = Math.Min(count, items.Length) - 1; i >= 0; i--)
            {
                if (match(items[i]))
                    return items[i];
            }

            return default(T);
        }

        public static T FindMax<T>(this IEnumerable<T> items, Func<T, float> getValue)
        {
            return FindMin(items, item => -getValue(item));
        }

        public static T FindMin<T>(this IEnumerable<T> items, Func<T, float> getValue)
        {
            var result = default(T);
            var min = float.MaxValue;
            foreach (var item in items)
            {
                var value = getValue(item);
                if (value < min)
                {
                    min = value;
                    result = item;
                }
            }

            return result;
        }

        /// <summary>
        /// The item with the smallest key above the current item's key; default when there is
        /// none.
        /// </summary>
        public static T GetNextBy<T, TKey>(this IEnumerable<T> items, T current, Func<T, TKey> getKey)
            where TKey : IComparable<TKey>
        {
            var currentKey = getKey(current);
            return GetMinBy(items.Where(item => getKey(item).CompareTo(currentKey) > 0), getKey);
        }

        /// <summary>
        /// The item with the largest key below the current item's key; default when there is
        /// none.
        /// </summary>
        public static T GetPrevBy<T, TKey>(this IEnumerable<T> items, T current, Func<T, TKey> getKey)
            where TKey : IComparable<TKey>
        {
            var currentKey = getKey(current);
            return GetMaxBy(items.Where(item => getKey(item).CompareTo(currentKey) < 0), getKey);
        }

        /// <summary>
        /// The first item with the smallest key; default for no items.
        /// </summary>
        public static T GetMinBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> getKey) where TKey : IComparable<TKey>
        {
            var result = default(T);
            var resultKey = default(TKey);
            var found = false;
            foreach (var item in items)
            {
                var key = getKey(item);
                if (!found || key.CompareTo(resultKey) < 0)
                {
                    found = true;
                    result = item;
                    resultKey = key;
                }
            }

            return result;
        }

        /// <summary>
        /// The first item with the largest key; default for no items.
        /// </summary>
        public static T GetMaxBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> getKey) where TKey : IComparable<TKey>
        {
            var result = default(T);
            var resultKey = default(TKey);
            var found = false;
            foreach (var item in items)
            {
                var key = getKey(item);
                if (!found || key.CompareTo(resultKey) > 0)
                {
                    found = true;
                    result = item;
                    resultKey = key;
                }
            }

            return result;
        }

        public static T GetRandom<T>(this IList<T> items)
        {
            return items[Random.Range(0, items.Count)];
        }

        /// <summary>
        /// A random one of the items that match; default when none does.
        /// </summary>
        public static T GetRandom<T>(this IList<T> items, Func<T, bool> match)
        {
            var matching = items.Where(match).ToList();
            return matching.Count > 0 ? matching.GetRandom() : default(T);
        }

        public static TOut[] ConvertAll<TIn, TOut>(IEnumerable<TIn> items, Func<TIn, TOut> converter)
        {
            return items.Select(converter).ToArray();
        }

        /// <summary>
        /// 0 when both map the same keys to equal values. Otherwise the first differing value of
        /// a decides, in a's order; a key that only a has gives 1, one that only b has gives -1.
        /// </summary>
        public static int CompareTo<TKey, TValue>(this IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b)
            where TValue : IComparable<TValue>
        {
            foreach (var pair in a)
            {
                TValue value;
                if (!b.TryGetValue(pair.Key, out value))
                    return 1;

                var result = pair.Value.CompareTo(value);
                if (result != 0)
                    return result;
            }

            return b.Keys.All(a.ContainsKey) ? 0 : -1;
        }

        /// <summary>
        /// Compares item by item, then by length.
        /// </summary>
        public static int CompareTo<T>(IList<T> a, IList<T> b) where T : IComparable<T>
        {
            for (var i = 0; i < a.Count && i < b.Count; i++)
            {
                var result = a[i].CompareTo(b[i]);
                if (result != 0)
                    return result;
            }

            return a.Count.CompareTo(b.Count);
        }

        /// <summary>
        /// Sorts the first count items in place, stable.
        /// </summary>
        public static void InsertionSort<T>(this T[] items, int count, Func<T, T, bool> less)
        {
            for (var i = 1; i < count; i++)
            {
                var item = items[i];
                var j = i - 1;
                while (j >= 0 && less(item, items[j]))
                {
                    items[j + 1] = items[j];
                    j--;
                }

                items[j + 1] = item;
            }
        }

        /// <summary>
        /// Grows the list with value or cuts it to size items.
        /// </summary>
        public static void Resize<T>(List<T> list, int size, T value)
        {
            if (list.Count > size)
            {
                list.RemoveRange(size, list.Count - size);
            }

            while (list.Count < size)
            {
                list.Add(value);
            }
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// Runs the action after the given number of frames.
        /// </summary>
        public static IEnumerator CreateEnumerator(Action action, int frames = 1)
        {
            for (var i = 0; i < frames; i++)
            {
                yield return null;
            }

            action();
        }

        public static IEnumerator CreateDelayedEnumerator(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        public static Coroutine StartDelayedCoroutine(MonoBehaviour owner, float seconds, Action action)
        {
            return owner.StartCoroutine(CreateDelayedEnumerator(action, seconds));
        }

        public static Coroutine StartRealtimeDelayedCoroutine(MonoBehaviour owner, float seconds, Action action)
        {
            return owner.StartCoroutine(DoRealtimeSecondsLater(seconds, action));
        }

        private static IEnumerator DoRealtimeSecondsLater(float seconds, Action action)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }

        public static Coroutine StartWaitForEndOfFrameCoroutine(MonoBehaviour owner, Action action)
        {
            return owner.StartCoroutine(DoAtEndOfFrame(action));
        }

        private static IEnumerator DoAtEndOfFrame(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }

        /// <summary>
        /// PlayRestricted after delay seconds of game time, through the SchedulerBehaviour;
        /// disposing the result before then cancels it.
        /// </summary>
        public static IDisposable PlayRestrictedDelayed(this AudioSource audioSource, float delay, bool ignoreRestrictor)
        {
            var action = global::Common.Scheduler.ScheduledActionFactory.CreateDelayedAction(
                () => global::GamePlay.Audio.AudioSourceExt.PlayRestricted(audioSource, ignoreRestrictor), delay);
            CommandsStreams.Main.OnNext(global::Common.Scheduler.SchedulerBehaviour.EVENT_SCHEDULE_ACTION, action);
            return action;
        }

        /// <summary>
        /// The action runs a frame later unless the owner is gone by then.
        /// </summary>
        public static IEnumerator DoFrameLater(MonoBehaviour owner, Action action)
        {
            return DoFramesLater(owner, 1, action);
        }

        public static IEnumerator DoFramesLater(MonoBehaviour owner, int frames, Action action)
        {
            for (var i = 0; i < frames; i++)
            {
                yield return null;
            }

            if (owner != null)
                action();
        }

        public static IEnumerator DoSecondsLater(MonoBehaviour owner, float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            if (owner != null)
                action();
        }
        #endregion

        #region Vectors
        public static Vector3 ChangeX(this Vector3 vector, float x = 0f)
        {
            vector.x = x;
            return vector;
        }

        public static Vector3 ChangeY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        public static Vector3 ChangeZ(this Vector3 vector, float z = 0f)
        {
            vector.z = z;
            return vector;
        }

        public static Vector2 ToVector2(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        /// <summary>
        /// The point as seen from above: x and z.
        /// </summary>
        public static Vector2 ToTopVector2(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }

        /// <summary>
        /// Shortens the horizontal part of the vector to range at most; y stays.
        /// </summary>
        public static Vector3 RangeByXZ(this Vector3 vector, float range)
        {
            var horizontal = new Vector2(vector.x, vector.z);
            if (horizontal.magnitude <= range)
                return vector;

            horizontal = horizontal.normalized * range;
            return new Vector3(horizontal.x, vector.y, horizontal.y);
        }

        public static void SetAnchoredPositionX(this RectTransform rectTransform, float x)
        {
            var position = rectTransform.anchoredPosition;
            position.x = x;
            rectTransform.anchoredPosition = position;
        }

        public static void SetAnchoredPositionY(this RectTransform rectTransform, float y)
        {
            var position = rectTransform.anchoredPosition;
            position.y = y;
            rectTransform.anchoredPosition = position;
        }

        public static void SetWidth(this RectTransform rectTransform, float width)
        {
            var size = rectTransform.sizeDelta;
            size.x = width;
            rectTransform.sizeDelta = size;
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            var size = rectTransform.sizeDelta;
            size.y = height;
            rectTransform.sizeDelta = size;
        }

        public static Vector2 ChangeX(this Vector2 vector, float x)
        {
            vector.x = x;
            return vector;
        }

        /// <summary>
        /// Turns a direction by a random angle within scatterAngle degrees of it.
        /// </summary>
        public static Quaternion GetScatterRotation(float scatterAngle, Vector3 direction)
        {
            var offset = Random.insideUnitCircle * scatterAngle;
            return ScatterRotation(offset.x, offset.y, direction);
        }

        /// <summary>
        /// Turns a direction sideways by a random angle between angles.x and angles.y degrees.
        /// </summary>
        public static Quaternion GetScatterRotation(Vector2 angles, Vector3 direction)
        {
            return ScatterRotation(Random.Range(angles.x, angles.y), 0f, direction);
        }

        /// <summary>
        /// Turns a direction into one sector of a ring: the sector lies between sector.x and
        /// sector.y degrees around the direction, the ring between spread.x and spread.y degrees
        /// sideways and between scatter.x and scatter.y degrees up or down.
        /// </summary>
        public static Quaternion GetScatterRotation(Vector2 spread, Vector2 scatter, Vector2 sector, Vector3 direction)
        {
            var angle = Random.Range(sector.x, sector.y) * Mathf.Deg2Rad;
            var distance = Random.value;
            var horizontal = Mathf.Lerp(spread.x, spread.y, distance) * Mathf.Cos(angle);
            var vertical = Mathf.Lerp(scatter.x, scatter.y, distance) * Mathf.Sin(angle);
            return ScatterRotation(horizontal, vertical, direction);
        }

        private static Quaternion ScatterRotation(float horizontal, float vertical, Vector3 direction)
        {
            var right = Vector3.Cross(Vector3.up, direction);
            if (right.sqrMagnitude < Mathf.Epsilon)
                right = Vector3.right;

            return Quaternion.AngleAxis(horizontal, Vector3.up) * Quaternion.AngleAxis(vertical, right.normalized);
        }

        public static float GetPixels(this float inches)
        {
            return inches * GetDpi();
        }

        public static float GetPixels(this int inches)
        {
            return inches * GetDpi();
        }

        public static float GetInch(this float pixels)
        {
            return pixels / GetDpi();
        }

        private static float GetDpi()
        {
            // Screens that report no density are taken as 160 dpi.
            return Screen.dpi > 0f ? Screen.dpi : 160f;
        }

        public static float GetDuration(this AnimationCurve curve)
        {
            if (curve == null || curve.length == 0)
                return 0f;

            return curve[curve.length - 1].time;
        }
        #endregion

        #region Scene objects
        public static T GetComponentAlways<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Adds a new component of the given component's own type; no values are copied.
        /// </summary>
        public static T AddComponent<T>(this GameObject gameObject, T component) where T : Component
        {
            return (T)gameObject.AddComponent(component.GetType());
        }

        /// <summary>
        /// Shows or hides without deactivating: a UI object through a CanvasGroup, which also stops
        /// it taking input, anything else through its renderers.
        /// </summary>
        public static void SetVisible(this GameObject gameObject, bool value = true)
        {
            SetVisible(gameObject, value, value);
        }

        /// <summary>
        /// With interactable a UI object hidden this way still takes input.
        /// </summary>
        public static void SetVisible(this GameObject gameObject, bool value, bool interactable)
        {
            if (gameObject.transform is RectTransform)
            {
                var canvasGroup = GetComponentAlways<CanvasGroup>(gameObject);
                canvasGroup.alpha = value ? 1f : 0f;
                canvasGroup.interactable = interactable;
                canvasGroup.blocksRaycasts = interactable;
                return;
            }

            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = value;
            }
        }

        /// <summary>
        /// The counterpart of SetVisible.
        /// </summary>
        public static bool IsVisible(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
                return false;

            if (gameObject.transform is RectTransform)
            {
                var canvasGroup = gameObject.GetComponent<CanvasGroup>();
                return canvasGroup == null || canvasGroup.alpha > 0f;
            }

            var renderer = gameObject.GetComponentInChildren<Renderer>();
            return renderer != null && renderer.enabled;
        }

        public static bool IsVisible(Camera camera, Vector3 position)
        {
            var point = camera.WorldToViewportPoint(position);
            return point.z > 0f && point.x >= 0f && point.x <= 1f && point.y >= 0f && point.y <= 1f;
        }

        /// <summary>
        /// Sets the alpha of every UI graphic under the object.
        /// </summary>
        public static void SetAlpha(this GameObject gameObject, float alpha)
        {
            foreach (var graphic in gameObject.GetComponentsInChildren<Graphic>(true))
            {
                var color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }

        public static void SetLayerRecursivley(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursivley(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Sets the highlight kind on the materials of the object's renderers; 0 means none.
        /// </summary>
        public static void SetHighlightEffect(this GameObject gameObject, int type, bool includeChildren = true,
            bool includeInactive = false)
        {
            var renderers = includeChildren
                ? gameObject.GetComponentsInChildren<Renderer>(includeInactive)
                : gameObject.GetComponents<Renderer>();

            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.materials)
                {
                    material.SetFloat("_HighlightType", type);
                }
            }
        }

        public static void ResetLocalValues(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static void RemoveComponents<T>(this GameObject gameObject) where T : Component
        {
            foreach (var component in gameObject.GetComponents<T>())
            {
                Object.Destroy(component);
            }
        }

        public static void RemoveComponentsInChildren<T>(this GameObject gameObject, bool includeInactive = false) where T : Component
        {
            foreach (var component in gameObject.GetComponentsInChildren<T>(includeInactive))
            {
                Object.Destroy(component);
            }
        }

        public static void ForEachChild<T>(this GameObject gameObject, Action<T> action) where T : Component
        {
            foreach (var component in gameObject.GetComponentsInChildren<T>(true))
            {
                action(component);
            }
        }

        public static void AllChildSetActiveRecursively(this GameObject gameObject, bool active)
        {
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetActive(active);
                AllChildSetActiveRecursively(child.gameObject, active);
            }
        }

        public static void AllChildSetActiveRecursively(this Component component, bool active)
        {
            AllChildSetActiveRecursively(component.gameObject, active);
        }

        /// <summary>
        /// Destroys the direct children that match.
        /// </summary>
        public static void DestroyAllChilds(this Transform parent, Func<Transform, bool> match)
        {
            var children = new List<Transform>();
            foreach (Transform child in parent)
            {
                if (match(child))
                    children.Add(child);
            }

            foreach (var child in children)
            {
                Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Descendants carrying the tag, the root itself not included.
        /// </summary>
        public static List<Transform> FindChildrenByTag(this Transform root, string tag, bool includeInactive = false)
        {
            var result = new List<Transform>();
            foreach (var child in root.GetComponentsInChildren<Transform>(includeInactive))
            {
                if (child != root && child.CompareTag(tag))
                    result.Add(child);
            }

            return result;
        }

        /// <summary>
        /// The first descendant with the name, searched depth first; null when there is none.
        /// </summary>
        public static Transform FindChildByName(this Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name == name)
                    return child;

                var result = FindChildByName(child, name);
                if (result != null)
                    return result;
            }

            return null;
        }

        public static int CountAllChilds(this Transform parent, Func<Transform, bool> match)
        {
            var count = 0;
            foreach (Transform child in parent)
            {
                if (match(child))
                    count++;
            }

            return count;
        }

        public static void DeactivateAllChilds(this Transform parent)
        {
            foreach (Transform child in parent)
            {
                child.gameObject.SetActive(false);
            }
        }

        public static Transform FindChildByTag(this Transform root, string tag)
        {
            return FindChildrenByTag(root, tag, true).FirstOrDefault();
        }

        public static GameObject NewGameObj(Transform parent, string name)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        public static T FindLoadedObjectOfType<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        public static void EnableRigidbody(Rigidbody rigidbody, bool enable)
        {
            rigidbody.isKinematic = !enable;
            rigidbody.detectCollisions = enable;
        }

        /// <summary>
        /// Plays every particle system on the object and its children.
        /// </summary>
        public static void StartParticleSystem(GameObject gameObject)
        {
            foreach (var particleSystem in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Play(false);
            }
        }

        public static void StopParticleSystem(GameObject gameObject)
        {
            foreach (var particleSystem in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Stop(false);
            }
        }

        /// <summary>
        /// Places the UI element over a world point seen by the main camera.
        /// </summary>
        public static void BindToPoint(this RectTransform rectTransform, Vector3 worldPoint, Camera uiCamera, Camera mainCamera)
        {
            var screenPoint = mainCamera.WorldToScreenPoint(worldPoint);
            var parent = rectTransform.parent as RectTransform;
            Vector3 position;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(parent != null ? parent : rectTransform,
                screenPoint, uiCamera, out position))
            {
                rectTransform.position = position;
            }
        }

        public static void SetPadding(this LayoutGroup layoutGroup, Padding side, int value)
        {
            var padding = layoutGroup.padding;
            switch (side)
            {
                case Padding.Left:
                    padding.left = value;
                    break;
                case Padding.Right:
                    padding.right = value;
                    break;
                case Padding.Top:
                    padding.top = value;
                    break;
                case Padding.Bottom:
                    padding.bottom = value;
                    break;
            }

            layoutGroup.padding = padding;
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)layoutGroup.transform);
        }
        #endregion

        #region Platform and files
        public static bool IsNetClient()
        {
            return UnityEngine.Networking.NetworkClient.active;
        }

        public static bool IsNetServer()
        {
            return UnityEngine.Networking.NetworkServer.active;
        }

        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                default:
                    return "standalone";
            }
        }

        public static string GetLanguageCode()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
                case SystemLanguage.Belarusian:
                    return "ru";
                default:
                    return "en";
            }
        }

        public static string GetCountryCode()
        {
            try
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        public static List<string> ListOfStringsFromCommandLine()
        {
            return Environment.GetCommandLineArgs().ToList();
        }

        /// <summary>
        /// Reads the value that follows the name in the arguments; false when the name is missing
        /// or last.
        /// </summary>
        public static bool GetArgument(List<string> args, string name, ref string value)
        {
            var index = args.IndexOf(name);
            if (index < 0 || index + 1 >= args.Count)
                return false;

            value = args[index + 1];
            return true;
        }

        /// <summary>
        /// A path under Assets/Resources as Resources.Load takes it: the folder prefix and the
        /// extension cut off.
        /// </summary>
        public static string GetResourcesPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            const string resources = "Resources/";
            var index = path.LastIndexOf(resources, StringComparison.Ordinal);
            if (index >= 0)
                path = path.Substring(index + resources.Length);

            var extension = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(extension))
                path = path.Substring(0, path.Length - extension.Length);

            return path;
        }

        /// <summary>
        /// A Resources.Load path as a path under Assets/Resources.
        /// </summary>
        public static string GetFullResourcesPath(this string path)
        {
            return "Assets/Resources/" + GetResourcesPath(path);
        }

        public static string LoadTextFromResources(string path)
        {
            // Resources names a text file without its last extension only (x.json.txt is "x.json"), as GetData loads it.
            var asset = Resources.Load<TextAsset>(path);
            return asset != null ? asset.text : null;
        }

        /// <summary>
        /// The prefab at the path, or with instantiate a new copy of it; null when nothing is there.
        /// </summary>
        public static GameObject LoadResource(this string path, bool instantiate)
        {
            var prefab = Resources.Load<GameObject>(GetResourcesPath(path));
            if (!instantiate || prefab == null)
                return prefab;

            return Object.Instantiate(prefab);
        }

        public static byte[] ReadFully(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static void WriteAllText(string path, string text)
        {
            CreateDirectoryFor(path);
            File.WriteAllText(path, text);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            CreateDirectoryFor(path);
            File.WriteAllBytes(path, bytes);
        }

        private static void CreateDirectoryFor(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Decrypts the bytes with the key and unpacks the gzip text inside.
        /// </summary>
        public static string DecodeCompressedToString(byte[] bytes, string key)
        {
            return Compression.Utility.Decompress(DataManager.AesLib.Utility.Decrypt(bytes, key));
        }
        #endregion
    }
}
