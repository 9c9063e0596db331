/*
 * Appends the signed-in user's ID to a crash-report form as a UTF-8 "userID" field. When no
 * UserInfo is available it logs a warning and returns the form unchanged.
 */
using System.Text;
using ServerSide;
using UnityEngine;

namespace Tools.EvoHockeyApp
{
    public class HockeyAppTools
    {
        public static WWWForm AddUserIdToForm(WWWForm form)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            if (userInfo == null)
            {
                Debug.LogWarning("<color=red>Cannot get userID for crashLog</color>");
                return form;
            }

            string userId = userInfo.UserId.CurrentValue.ToString();
            form.AddField("userID", userId, Encoding.UTF8);
            return form;
        }
    }
}
