/*
 * Builds a "setName" command and offers static checks of a candidate name against limits in the
 * static storage. A name passes IsValidUsername only if its length lies within the configured
 * minimum and maximum, both inclusive, and every character comes from the character set of at
 * least one language.
 */
using Network;
using ServerSide.Commands;
using System.Text.RegularExpressions;

namespace ServerSide.Commands
{
    public class SetNameCommand : GameCommandBase
    {
        public const string EVENT = "setName";

        public SetNameCommand(string name) :
            base("setName")
        {
            Name = name;
        }

        public static bool IsValidUsername(string userName, ServerData.Storage storage)
        {
            // The checks short-circuit from left to right, so the regex loop runs only for names
            // of allowed length.
            return CheckMinCharacters(userName, storage) && CheckMaxCharacters(userName, storage) && CheckInvalidCharacters(userName, storage);
        }

        public static bool CheckMinCharacters(string userName, ServerData.Storage storage)
        {
            return userName.Length >= storage.UserSettings.MinNameLength;
        }

        public static bool CheckMaxCharacters(string userName, ServerData.Storage storage)
        {
            return userName.Length <= storage.UserSettings.MaxNameLength;
        }

        public static bool CheckInvalidCharacters(string userName, ServerData.Storage storage)
        {
            foreach(var language in storage.Languages.Values)
            {
                // Each language's symbols form a character class together with digits, hyphen,
                // space and asterisk. The whole name must fit one language's class: a name that
                // mixes letters from two languages fails unless one language lists both sets. Case
                // is ignored.
                var pattern = $@"^[{language.Symbols}0-9-\ \*]+$";
                var match = Regex.IsMatch(userName, pattern, RegexOptions.IgnoreCase);
                if (match)
                    return true;
            }

            // If storage has no languages, every name fails this check.
            return false;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("name")]
        public string Name { get; private set; }
    }
}
