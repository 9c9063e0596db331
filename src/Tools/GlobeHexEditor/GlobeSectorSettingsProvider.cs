/*
 * Looks up GlobePointSettings by sector type in the list handed to Initialize, which must be
 * called first; on no match it logs an error and returns the list's first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public class GlobeSectorSettingsProvider
    {
        private List<GlobePointSettings> _pointSettings;

        public void Initialize(List<GlobePointSettings> settings)
        {
            _pointSettings = settings;
        }

        public GlobePointSettings GetSectorSettings(GlobeSectorType type)
        {
            var pointSettings = _pointSettings.Find(sectorSettings => sectorSettings.Type == type);
            if (pointSettings == null)
            {
                Debug.LogError("Cant find point settings for type = " + type);
                // First throws InvalidOperationException when the list is empty.
                return _pointSettings.First();
            }
            return pointSettings;
        }
    }
}
