/*
 * Extends the base rim highlight so that setting, lerping back to default and resetting the unit's
 * highlight are also passed to each weapon view's own rim controller. Grenade and aiming highlight
 * settings are built once from the stored fight settings when the controller is created, and the
 * unit's renderers are registered then.
 */
using System.Collections.Generic;
using ServerData;
using UnityEngine;

namespace GamePlay
{
    public class UnitRimHighlightController : RimHighlightController
    {
        private readonly Unit _unit;

        public readonly RimLightSettings GrenadeHighlightSettings;
        public readonly RimLightSettings AimingHighlightSettings;

        private Dictionary<Material, RimLightSettings> _cache;

        public UnitRimHighlightController(Unit unit, List<Renderer> unitRenderers)
        {
            _unit = unit;

            var storage = Storage.GetStorage();
            // Read-only presets made at construction; settings changed in storage later do not
            // change them.
            GrenadeHighlightSettings = RimLightSettings.Create(storage.FightSettings.GrenadeHighlighting);
            AimingHighlightSettings = RimLightSettings.Create(storage.FightSettings.AimingHighlighting);

            AddRenderers(unitRenderers);
        }

        public override void ResetHighlight()
        {
            base.ResetHighlight();

            // The unit's own highlight is cleared by the base call, then each weapon's.
            ResetWeaponsHighlight();
        }

        public override void SetHighlight(RimLightSettings settings)
        {
            base.SetHighlight(settings);

            // Weapons are read from the unit on each call, so weapons held at that moment get the
            // same settings.
            foreach (var weaponView in _unit.Weapons)
            {
                weaponView.RimHighlightController.SetHighlight(settings);
            }
        }

        public override void LerpToDefault(RimLightSettings lerpFrom, float t)
        {
            base.LerpToDefault(lerpFrom, t);

            foreach (var weaponView in _unit.Weapons)
            {
                weaponView.RimHighlightController.LerpToDefault(lerpFrom, t);
            }
        }

        public void ResetWeaponsHighlight()
        {
            foreach (var weaponView in _unit.Weapons)
            {
                weaponView.RimHighlightController.ResetHighlight();
            }
        }
    }
}
