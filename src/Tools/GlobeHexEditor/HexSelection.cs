/*
 * Draws an outline around the globe sector picked through the GlobePoint.selectPoint command,
 * which it listens for only while enabled. OnSelect rebuilds two MeshData buffers: an outer
 * outline ring, and a transparent hex body with an inner outline ring. MeshCreator combines the
 * two buffers into one mesh with two submeshes. OnSelect then rotates the object to the sector's
 * grid and fires the Select animator trigger. Initialize must supply the HexFactory before the
 * first selection, since OnSelect uses _factory and _meshCreator.
 */
using System;
using ServerData;
using UnityEngine;
using Yarx;

namespace Tools.GlobeHexEditor
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class HexSelection : MonoBehaviour
    {
        [SerializeField] private SelectionColor[] _selectionColors;
        [SerializeField] private Color _defaultColor;
        [SerializeField] private Animator _animator;

        [SerializeField] private float _selectionOuterWidth = -0.2f;
        [SerializeField] private float _selectionInnerWidth = 0.1f;

        private CompositeDisposable _subscriptions;
        private HexFactory _hexFactory;

        private MeshFilter _meshFilter;
        private MeshRenderer _meshRender;
        private MeshData _bodyHex = new MeshData();
        private MeshData _selection = new MeshData();
        private HexFactory _factory;
        private MeshCreator _meshCreator;

        /// <summary>
        /// One instance is reused for every edge of both rings; its fields are rewritten before
        /// each AddOutlinePart call.
        /// </summary>
        private HexOutlineMeshData _tempOutlineData;

        private void Awake()
        {
            this._tempOutlineData = new HexOutlineMeshData();
            _meshFilter = GetComponent<MeshFilter>();
            _meshRender = GetComponent<MeshRenderer>();
            // Hidden until the first selection builds a mesh.
            _meshRender.enabled = false;
        }

        public void Initialize(HexFactory hexFactory)
        {
            _factory = hexFactory;
            _meshCreator = new MeshCreator(_factory);
        }

        public void OnEnable()
        {
            // Subscribed here and disposed in OnDisable, so a disabled selection ignores the
            // command and each enable makes a fresh subscription.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<GlobeSectors, Transform>("GlobePoint.selectPoint", OnSelect)
            };
        }

        private void OnSelect(GlobeSectors sector, Transform point)
        {
            this._meshRender.enabled = true;
            // Both buffers are cleared so each selection replaces the previous geometry instead of
            // appending to it.
            this._selection.Clear();
            this._bodyHex.Clear();

            Vector2Int hexPosition = new Vector2Int(sector.X, sector.Y);
            Color selectionColor = GetSelectionColor(sector.GetCurrentType());
            Color transparent = Color.white;
            // White with zero alpha: the hex body carries no visible colour, only the outlines do.
            transparent.a = 0;
            
            for (var i = 0; i < 6; ++i)
            {
                _tempOutlineData.Color = selectionColor;
                _tempOutlineData.EdgeIndex = i;
                _tempOutlineData.Width = _selectionOuterWidth;
                
                _factory.AddOutlinePart(_selection, hexPosition, _tempOutlineData);
            }

            _factory.AddHexMesh(_bodyHex, hexPosition, transparent);

            for (var i = 0; i < 6; ++i)
            {
                _tempOutlineData.Color = selectionColor;
                _tempOutlineData.EdgeIndex = i;
                _tempOutlineData.Width = _selectionInnerWidth;
                
                _factory.AddOutlinePart(_bodyHex, hexPosition, _tempOutlineData);
            }

            // Body first, outer ring second: MeshCreator turns them into submesh 0 and 1, with the
            // ring's indices offset by the body's vertex count.
            this._meshFilter.mesh = _meshCreator.Create(new[] {_bodyHex, _selection});
            SetRotation(sector);
            _animator.SetTrigger("Select");
        }

        private void SetRotation(GlobeSectors sector)
        {
            transform.localRotation = Quaternion.Euler(sector.Grid.GetRotation());
        }

        private Color GetSelectionColor(GlobePoints.TypeE type)
        {
            SelectionColor selectionColor = Assets.Scripts.Common.Utils.Find(_selectionColors, settings => settings.Type == type);
            if (selectionColor != null)
            {
                return selectionColor.OutlineColor;
            }
            // Used when no SelectionColor entry matches the sector's current type.
            return _defaultColor;
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);

        }
    }
}
