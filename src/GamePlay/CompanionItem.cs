/*
 * A list entry for one companion, or for an empty slot when the info is null. Init fills the name
 * and picks which visuals show. A click publishes the stored CompanionInfo on the main command
 * stream under EVENT_CLICK. While enabled, the entry listens for "CompanionMenu.selected" and
 * lights its Selected marker only when the announced companion is its own.
 */
using ServerSide;
using System;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Yarx.Extentions;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
    public class CompanionItem : MonoBehaviour
    {
        public const string EVENT_CLICK = "CompanionItem.click";

        public UnityEngine.UI.Text Name;
        public UnityEngine.UI.Image WeaponIcon;
        public GameObject Selected;
        public GameObject Avatar;
        public GameObject None;

        private CompanionInfo _info;
        private CompositeDisposable _subscriptions;

        public void OnEnable()
        {
            // A fresh container is made on every enable, and OnDisable disposes it, so the
            // selection listener lives exactly as long as the component is enabled.
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<CompanionInfo>("CompanionMenu.selected",
                OnCompanionSelected));
        }

        public void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Init(string name, CompanionInfo info, bool selected)
        {
            Name.text = name;
            _info = info;
            Selected.SetActive(selected);
            // Avatar and weapon icon show only when there is info, and None shows only when there
            // is not, so exactly one of the two visual states is active.
            Avatar.SetActive(_info != null);
            None.SetActive(_info == null);
            WeaponIcon.gameObject.SetActive(_info != null);
        }

        public void OnClick()
        {
            // An empty slot publishes null as its payload.
            CommandsStreams.Main.OnNext(EVENT_CLICK, _info);
        }

        private void OnCompanionSelected(CompanionInfo info)
        {
            // Compared with ==, so an empty slot is also marked when null is announced as the
            // selection.
            Selected.SetActive(_info == info);
        }
    }
}
