/*
 * Shows one holographic table slot as a 3D model tinted by the slot's state. Init wires two
 * reactive values: a prefab path whose changes rebuild the child model, and a highlight state
 * mapped through the material dictionary onto the current model. UpdateItem must follow Init. It
 * reads the slot status, the slot's fight wave and a shared list of free squads, then pushes new
 * values into both. Dispose drops the subscriptions and the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI;
using UI.Polygon;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Yarx.Extentions;

namespace UI.Polygon
{
    public class HolographicTableSlotItem : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Each value is a key into the materials dictionary passed to Init, and a value with no
        /// entry there makes the lookup throw.
        /// </summary>
        public enum HighlightState
        {
            Default = 0,
            Active = 1,
            Available = 2
        }

        private readonly UnityBehavior<string> _reactivePrefabPath = new UnityBehavior<string>(String.Empty);
        private readonly UnityBehavior<HighlightState> _highlightState = new UnityBehavior<HighlightState>(HighlightState.Default);
        
        private UserInfo _userInfo;
        private int _slotIndex;
        private Dictionary<HighlightState, Material> _materials;
        private BaseFight _baseFightTemplate;
        private GameObject _model;
        private bool _canUpdateMaterial;

        private IDisposable _subscription;


        public void Init(Storage storage, UserInfo userInfo, int slotIndex, Dictionary<HighlightState, Material> materials)
        {
            _userInfo = userInfo;
            _slotIndex = slotIndex;
            _materials = materials;
            _baseFightTemplate = storage.BaseDefenseSettings.FightId;

            _subscription = new CompositeDisposable
            {
                _highlightState.Select(state => _materials[state]).Subscribe(UpdateMaterial),
                _reactivePrefabPath.Subscribe(UpdateModel)
            };
        }

        public void UpdateItem(List<SquadInfo> remainingSquads)
        {
            BaseSlot userSlot = _userInfo.Base.Slots[_slotIndex];
            BaseUnitsInfo userSquads = _userInfo.BaseSquads;
            // The slot index also picks the wave. The wave's unit type gives the price and preview
            // prefab for an unlocked slot, or the squad type to look for in a bought empty one.
            var waveType = _baseFightTemplate.Fight.Data.Waves[_slotIndex].BaseUnitType;

            if (userSlot.Status == SlotStatus.Unlocked)
            {
                _canUpdateMaterial = false;
                // An unlocked slot previews the wave's table prefab only when the user can pay its
                // current price; otherwise the model is removed.
                _reactivePrefabPath.OnNext(_userInfo.HasEnoughMoney(new List<UserInfo.MoneyCount>
                    {
                        waveType.CurrentPrice()
                    }) ? waveType.GeyserTablePrefab : string.Empty);
            }
            else if (userSlot.Status == SlotStatus.Bought)
            {
                _canUpdateMaterial = true;
                SquadInfo squadInThisSlot = userSquads[userSlot.UnitId, userSlot.SquadId];
                // A slot holding a squad shows that squad. A UnitId of zero, or a squad missing
                // from the user's squads, falls through to the free-squad search.
                if (userSlot.UnitId > 0 && squadInThisSlot != null)
                {
                    var upgradeState = squadInThisSlot.BaseUnit.GetUpgradeState(userSlot.SquadId);
                    // The highlight is pushed before the path so that UpdateModel, which builds
                    // the new model, reads the new state from CurrentValue.
                    _highlightState.OnNext(upgradeState == BaseUnits.UpgradeState.CanAutoUpgrade ? HighlightState.Active : HighlightState.Default);
                    _reactivePrefabPath.OnNext(squadInThisSlot.BaseUnit.PrefabPath.TableUnit);
                }
                else
                {
                    SquadInfo freeSquad = remainingSquads.Find(squad => squad.BaseUnit.Type == waveType);
                    if (freeSquad != null)
                    {
                        _highlightState.OnNext(HighlightState.Available);
                        _reactivePrefabPath.OnNext(freeSquad.BaseUnit.PrefabPath.TableUnit);

                        // The same list is passed to every slot in turn, so removing the squad
                        // keeps later slots from showing it, and lower slot indices pick first.
                        remainingSquads.Remove(freeSquad);
                    }
                    else
                    {
                        _reactivePrefabPath.OnNext(string.Empty);
                    }
                }
            }
            else
            {
                _reactivePrefabPath.OnNext(string.Empty);
            }
        }

        private void UpdateModel(string prefabPath)
        {
            DestroyModel();
            if (String.IsNullOrEmpty(prefabPath))
            {
                return;
            }

            GameObject modelPrefab = ResourceManagment.ResourceManagerExt.LoadResource<GameObject>(prefabPath);
            _model = UnityEngine.Object.Instantiate(modelPrefab, transform, false);

            if (_canUpdateMaterial)
            {
                SetMaterial(_model, _materials[_highlightState.CurrentValue]);
            }
        }

		private void UpdateMaterial(Material material)
		{
            // Highlight changes with no model, or on an unlocked slot, are ignored; UpdateModel
            // applies the state when it builds a model.
            if (_model != null && _canUpdateMaterial)
            {
                SetMaterial(_model, material);
            }
        }

        private void SetMaterial(GameObject target, Material newMaterial)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                if ((renderer is MeshRenderer) || (renderer is SkinnedMeshRenderer))
                {
                    ChangeMaterial(renderer, newMaterial);
                }
            }
        }

        private static void ChangeMaterial(Renderer renderer, Material newMaterial)
        {
            // Renderer.materials returns a copy of the array, so the edited array has to be
            // assigned back at the end.
            Material[] materials = renderer.materials;
            for (int i = 0, length = materials.Length; i < length; i++)
            {
                // Slots without an _AlbedoMap property are left untouched. The others get a fresh
                // copy of the highlight material carrying the old albedo texture, so the model
                // keeps its texture.
                if (!materials[i].HasProperty("_AlbedoMap"))
                {
                    continue;
                }

                Texture mainTexture = materials[i].GetTexture("_AlbedoMap");

                materials[i] = UnityEngine.Object.Instantiate(newMaterial);
                materials[i].SetTexture("_AlbedoMap", mainTexture);
            }

            renderer.materials = materials;
        }

		private void DestroyModel()
        {
            if (_model != null)
            {
                UnityEngine.Object.Destroy(_model);
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscription);
            DestroyModel();
        }
    }
}
