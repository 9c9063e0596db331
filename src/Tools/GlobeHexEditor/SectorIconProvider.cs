/*
 * Creates sector icons for requests sent as the SectorIconProvider.GetIcon command while enabled.
 * The handler instantiates the prefab of the first SectorIcon matching the type and passes the new
 * copy to the callback; pointId plays no part in the choice.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace Tools.GlobeHexEditor
{
    public class SectorIconProvider : MonoBehaviour
    {
        public const string EVENT_GET_ICON = "SectorIconProvider.GetIcon";
        [SerializeField] private List<SectorIcon> _sectorIcons;
        private CompositeDisposable _subscriptions;

        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<GameObject>, int, GlobeSectorType>(EVENT_GET_ICON, OnGetIcon)
            };
        }

        private void OnGetIcon(Action<GameObject> returnResult, int pointId, GlobeSectorType sectorType)
        {
            var icon = GetIcon(pointId, sectorType);
            returnResult.SafeInvoke(icon);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }


        public GameObject GetIcon(int pointId, GlobeSectorType sectorType)
        {
            // With no matching entry, Find returns null and reading Icon throws
            // NullReferenceException.
            var sectorIcon = _sectorIcons.Find(icon => icon.SectorType == sectorType);
            return Instantiate(sectorIcon.Icon);
        }
    }
}
