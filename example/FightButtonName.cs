// The name a user clicks a console fight button by: its row's title and its fight's number ("Arena 1"); the copies of
// the button prefab are all named "Button(Clone)".
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal class FightButtonName : MonoBehaviour
    {
        private void Start()
        {
            var row = GetComponentInParent<global::UI.ConsoleMissionItem>();
            name = row.transform.Find("Title").GetComponent<Text>().text + " " + GetComponentInChildren<Text>().text;
        }
    }
}
