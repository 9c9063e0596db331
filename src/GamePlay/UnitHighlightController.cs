/*
 * Reference-counted rim-light highlighting for a unit that repeats every change on the unit's
 * weapons. The constructor builds the grenade and aiming settings from global fight settings and
 * registers the unit's renderers with the base controller. Each AddHighlight raises a counter and
 * each RemoveHighlight lowers it, and the highlight is cleared only when the count reaches zero.
 * While the unit is invulnerable, counting goes on but the visuals are not changed.
 */
using System.Collections.Generic;
using ServerData;
using UnityEngine;

namespace GamePlay
{
    public class UnitHighlightController : HighlightController
    {
        private readonly Unit _unit;

        public readonly RimLightSettings GrenadeHighlightSettings;
        public readonly RimLightSettings AimingHighlightSettings;
        
        /// <summary>
        /// Number of outstanding highlight requests; IsHighlighted is true while it is above zero.
        /// </summary>
        private int _highlightedTimesCount;
        private Dictionary<Material, RimLightSettings> _cache;
        
        public UnitHighlightController(Unit unit, List<Renderer> unitRenderers)
        {
            _unit = unit;
            var storage = Storage.GetStorage();
            GrenadeHighlightSettings = RimLightSettings.Create(storage.FightSettings.GrenadeHighlighting);
            AimingHighlightSettings = RimLightSettings.Create(storage.FightSettings.AimingHighlighting);
            AddRenderers(unitRenderers);
        }

        public bool IsHighlighted
        {
            get { return _highlightedTimesCount > 0; }
        }

        public void AddGrenadeHighlight()
        {
            AddHighlight(GrenadeHighlightSettings);
        }

        public void AddHighlight(RimLightSettings settings)
        {
            _highlightedTimesCount++;
            // The request is counted even while invulnerable, so a later RemoveHighlight stays
            // balanced.
            if (!_unit.IsInvulnerable)
            {
                SetHighlight(settings);
            }
        }

        public void RemoveHighlight()
        {
            // Clamped at zero, so extra removals do nothing. Example: two adds then one remove
            // leaves 1, and the highlight stays.
            _highlightedTimesCount = Mathf.Max(_highlightedTimesCount - 1, 0);
            if (IsHighlighted || _unit.IsInvulnerable)
            {
                return;
            }
            ResetHighlight();
        }

        public override void ResetHighlight()
        {
            base.ResetHighlight();
            ResetWeaponsHighlight();
        }

        public override void SetHighlight(RimLightSettings settings)
        {
            base.SetHighlight(settings);
            
            // Applies the same settings to every weapon so unit and weapons look the same.
            foreach (var weapon in _unit.Weapons)
            {
                weapon.HighlightController.SetHighlight(settings);
            }
        }

        public override void LerpToDefault(RimLightSettings lerpFrom, float t)
        {
            base.LerpToDefault(lerpFrom, t);
            
            // Weapons fade with the same lerpFrom and t as the unit.
            foreach (var weapon in _unit.Weapons)
            {
                weapon.HighlightController.LerpToDefault(lerpFrom, t);
            }
        }

        public void ResetWeaponsHighlight()
        {
            foreach (var weapon in _unit.Weapons)
            {
                weapon.HighlightController.ResetHighlight();
            }
        }
    }
}
