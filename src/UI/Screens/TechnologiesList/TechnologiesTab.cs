/*
 * Holds one tab's filter and sort order for the technologies screen, together with its label and
 * highlight. The screen calls Init to store both delegates and set the label from a storage
 * phrase. A click hands the tab back to the screen, which reads Filter and Comparison and calls
 * SetActive on every tab.
 */
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.TechnologiesList
{
    public class TechnologiesTab : MonoBehaviour
    {
        public Text Label;

        /// <summary>
        /// Null until Init runs; SetFilter ignores a null filter or comparison.
        /// </summary>
        public System.Predicate<ServerSide.UserInfo.Technology> Filter;
        public System.Comparison<ServerSide.UserInfo.Technology> Comparison;

        private TechnologiesScreen _screen;

        public void Init(TechnologiesScreen screen, Storage storage, string labelPhrase,
                         System.Predicate<ServerSide.UserInfo.Technology> filter,
                         System.Comparison<ServerSide.UserInfo.Technology> comparison)
        {
            Filter = filter;
            Comparison = comparison;
            Label.text = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, labelPhrase);
            _screen = screen;
        }

        public void OnClick()
        {
            _screen.OnTabClick(this);
        }

        public void SetActive(bool value)
        {
            // The Animator is looked up on every call, and its isActive bool drives the tab
            // highlight.
            GetComponent<Animator>().SetBool("isActive", value);
        }
    }
}
