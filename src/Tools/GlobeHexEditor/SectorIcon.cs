/*
 * Pairs a sector type with the icon prefab that SectorIconProvider instantiates for it.
 */
using System;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    [Serializable]
    public class SectorIcon
    {
        public GlobeSectorType SectorType;
        public GameObject Icon;
    }
}
