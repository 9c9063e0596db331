/*
 * Marks one of the user's letters as read and may delete it. The letter is found by id, and an
 * unknown id reports "ERROR_INVALID_LETTER_ID" and returns false. Under the "letters" key, IsRead
 * is published as true. After either outcome past the type check, the callbacks are swapped for a
 * no-op success and a logging error.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;

namespace ServerSide.Handlers
{
    public class ReadLetterHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            ReadLetterCommand readLetterCommand = command as ReadLetterCommand;

            if (readLetterCommand == null)
            {
                UnityEngine.Debug.Log("Mismatch command type");
                return false;
            }

            UserInfo userInfo = UserInfo.GetUserInfo();

            Letter letter = userInfo.Letters.Find(item => item.Id == readLetterCommand.LetterId);

            if (letter == null)
            {
                command.OnError("ERROR_INVALID_LETTER_ID");
                RemoveCommandCallbacks(command);
                return false;
            }

            if (ShouldUpdate("letters", updateKeys))
            {
                letter.IsRead.OnNext(true);
                // Removal needs all three conditions: a DeleteAfterReading letter with no bonuses,
                // or one whose bonus is not yet given, stays in the list.
                if (letter.DeleteAfterReading && letter.Bonuses.Count > 0 && letter.IsBonusGiven.CurrentValue)
                {
                    userInfo.Letters.Remove(letter);
                }
            }

            // Success is reported even when the "letters" key filtered out every change.
            command.OnSuccess(new Dictionary<string, object>());
            RemoveCommandCallbacks(command);

            return true;
        }
        private void RemoveCommandCallbacks(CommandBase command)
        {
            // !!! Убираем обработчики !!!
            command.OnSuccess = data => { };
            command.OnError = UnityEngine.Debug.LogError;
        }
    }
}
