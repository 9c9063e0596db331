/*
 * Marks the live units inside a cylinder around this object and tints two sphere meshes while any
 * of them belongs to another group. Initialize supplies the height, radius, owner group and player
 * id. Each client frame rebuilds the set of units in range, highlights newcomers, removes
 * highlights from units that left and sets the sphere colours; on the server Update does nothing.
 * Disabling restores the original colours and clears every highlight.
 */
using System.Linq;
using System.Collections.Generic;
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay
{
    public class SphereUnitHighlighter : MonoBehaviour
    {
        private const string TINT_COLOR_PROPERTY = "_TintColor";

        private float _height;
        private float _radius;
        [SerializeField]
        private MeshRenderer _outerSphere;
        [SerializeField]
        private MeshRenderer _innerSphere;
        [SerializeField]
        private Color _outerSphereWithUnits;
        [SerializeField]
        private Color _innerSphereWithUnits;

        private Color _defaultOuterColor;
        private Color _defaultInnerColor;
        /// <summary>
        /// Units found this frame; _previousHighlightedUnits holds last frame's, so units entering
        /// and leaving can be told apart.
        /// </summary>
        private readonly List<Unit> _highlightedUnits = new List<Unit>();
        private readonly List<Unit> _previousHighlightedUnits = new List<Unit>();

        private Groups _ownerGroup;
        private string _playerId;

        public void Initialize(float height, float radius, Groups group, string playerId)
        {
            _ownerGroup = group;
            _height = height;
            _radius = radius;
            _playerId = playerId;
        }

        private void Update()
        {
            if(NetworkServer.active)
                return;

            _previousHighlightedUnits.Clear();
            _previousHighlightedUnits.AddRange(_highlightedUnits);
            _highlightedUnits.Clear();
            // TryEnableHighlight refills _highlightedUnits from the units passed to it; the
            // difference is taken right after, so units seen last frame but not now lose their
            // highlight.
            CommandsStreams.Main.OnNext<System.Action<Unit>>("Unit.getUnit", TryEnableHighlight);

            var diff = _previousHighlightedUnits.Except(_highlightedUnits);

            foreach (var highlightedUnit in diff)
            {
                highlightedUnit.HighlightController.RemoveHighlight();
            }

            var hasHighlightedEnemy = HasHighlightedEnemy();
            // The owner's own unit can be highlighted, yet on its own it does not switch the
            // colours, because HasHighlightedEnemy looks only at the group.
            if (_highlightedUnits.Count > 0 && hasHighlightedEnemy)
            {
                SetColor(_outerSphere, _outerSphereWithUnits);
                SetColor(_innerSphere, _innerSphereWithUnits);
            }
            else
            {
                SetColor(_outerSphere, _defaultOuterColor);
                SetColor(_innerSphere, _defaultInnerColor);
            }
        }

        private bool HasHighlightedEnemy()
        {
            var hasEnemy = false;

            foreach (var unit in _highlightedUnits)
            {
                if (unit.GroupId != (int)_ownerGroup)
                {
                    hasEnemy = true;
                    break;
                }
            }

            return hasEnemy;
        }

        private void OnEnable()
        {
            // The colours the materials have when enabled become the defaults that OnDisable and
            // the no-enemy branch restore.
            _defaultOuterColor = GetColor(_outerSphere);
            _defaultInnerColor = GetColor(_innerSphere);
        }

        private void OnDisable()
        {
            SetColor(_outerSphere, _defaultOuterColor);
            SetColor(_innerSphere, _defaultInnerColor);
            foreach (var unit in _highlightedUnits)
            {
                unit.HighlightController.RemoveHighlight();
            }
            _previousHighlightedUnits.Clear();
            _highlightedUnits.Clear();
        }

        private void SetColor(MeshRenderer meshRenderer, Color color)
        {
            // Reading renderer.material gives this renderer its own material instance, so the tint
            // does not spread to other users of the shared material.
            if(NotNullAndHasTintColor(meshRenderer))
                meshRenderer.material.SetColor(TINT_COLOR_PROPERTY, color);
        }

        private Color GetColor(MeshRenderer meshRenderer)
        {
            return NotNullAndHasTintColor(meshRenderer)
                ? meshRenderer.material.GetColor(TINT_COLOR_PROPERTY)
                : Color.white;
        }

        private bool NotNullAndHasTintColor(MeshRenderer meshRenderer)
        {
            return
                meshRenderer != null &&
                meshRenderer.material.HasProperty(TINT_COLOR_PROPERTY);
        }

        private void TryEnableHighlight(Unit unit)
        {
            // A unit counts if it is alive, closer than _radius by the cylinder distance for
            // _height, and either in another group or the owner's own unit.
            var isOtherGroup = unit.GroupId != (int)_ownerGroup || _playerId == unit.Id;
            var isInner = unit.GetDistanceToCylindricExplosion(transform.position, _height) < _radius;

            if (!unit.IsAlive || !isInner || !isOtherGroup)
                return;
            _highlightedUnits.Add(unit);
            // Only units not highlighted last frame get AddGrenadeHighlight, so it is called once
            // on entry rather than every frame.
            if(!_previousHighlightedUnits.Contains(unit))
                unit.HighlightController.AddGrenadeHighlight();
        }
    }
}
