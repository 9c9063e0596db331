// Stand-in for the HockeyApp SDK's crash reporting: builds the form of a crash report; sends nothing.
using UnityEngine;

namespace HockeyApp
{
    public abstract class HockeyAppReporter : MonoBehaviour
    {
        protected virtual WWWForm CreateForm(string log)
        {
            var form = new WWWForm();
            form.AddField("log", log);
            return form;
        }
    }
}
