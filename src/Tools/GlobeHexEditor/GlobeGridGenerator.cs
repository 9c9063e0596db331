/*
 * Builds one rendered hex mesh per globe grid from server storage, colouring and outlining sectors
 * by what the user has passed or can act on. Initialize must run first: it wires the storage, the
 * point provider, the per-type sector settings and a HexFactory/MeshCreator pair used for all
 * geometry. CreateGrids then destroys the previous grid objects and, for each grid, splits its
 * sectors into two sets. Controlled points come from passed missions, and uncontrolled points are
 * those that are neither controlled nor one of six player-facing sector types. The two sets feed
 * two HexGridMeshData builds, a filled body and an outline-only pass, which are merged into one
 * mesh with two materials under this component's transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Tools.GlobeHexEditor
{
    public class GlobeGridGenerator : MonoBehaviour
    {
        /// <summary>
        /// Per-sector-type colours, outline styles and draw rules, handed to _settingsProvider in
        /// Initialize and looked up by GlobeSectorType afterwards.
        /// </summary>
        [SerializeField] private List<GlobePointSettings> _pointSettings;
        /// <summary>
        /// Style for the border around the whole controlled area. It is applied last in
        /// CreateHexOutline, so it wins over any sector outline on the same edge; the width is a
        /// 0–1 fraction of the hex radius, as HexFactory's outline vertices use it.
        /// </summary>
        [SerializeField] private Color _controlledAreaColor;
        [Range(0f, 1f)][SerializeField] private float _controlledAreaWidth;
        [SerializeField] private int _controlledAreaDrawPriority;

        /// <summary>
        /// Body material then outline material; CreateGridRenderer assigns them in that order,
        /// matching the body-then-outline order of the mesh data it passes to MeshCreator.
        /// </summary>
        [SerializeField] private Material _hexMaterial;
        [SerializeField] private Material _hexOutlineMaterial;

        private IUserGlobePointsProvider _globePointsProvider;
        private GlobeSectorSettingsProvider _settingsProvider = new GlobeSectorSettingsProvider();
        private ServerData.Storage _storage;
        private MeshCreator _meshCreator;
        public HexFactory HexFactory { get; private set; }

        /// <summary>
        /// GameObjects built by the last CreateGrids call, kept so the next call can destroy them
        /// before rebuilding.
        /// </summary>
        private readonly List<GameObject> _grids = new List<GameObject>();

        public void Initialize(IUserGlobePointsProvider provider, ServerData.Storage storage)
        {
            _storage = storage;
            _globePointsProvider = provider;
            _settingsProvider.Initialize(_pointSettings);
            
            // Globe radius 3.2 and hex radius 0.45 set the scale of every vertex this generator
            // produces; parent, material and flat mode keep their defaults.
            HexFactory = new HexFactory();
            HexFactory.Initialize(3.2f, 0.45f);
            _meshCreator = new MeshCreator(HexFactory);
            Debug.Log("GlobeGridGenerator Initialized");
        }

        public void CreateGrids()
        {
            // Unity's Destroy takes effect at the end of the frame, so old and new grid objects
            // briefly coexist; clearing the list right away leaves only the new ones tracked.
            foreach (GameObject grid in _grids)
            {
                Destroy(grid);
            }
            _grids.Clear();
        
            foreach (KeyValuePair<int, GlobeGrids> gridEntry in _storage.GlobeGrids)
            {
                GlobeGrids grid = gridEntry.Value;
                // All storage sectors that belong to this grid; they are used only to derive the
                // uncontrolled set.
                List<GlobeSectors> gridSectors = _storage.GlobeSectors.Values.Where(s => s.Grid == grid).ToList();

                List<Vector2Int> controlledPoints = GetControlledPoints(grid);

                List<Vector2Int> uncontrolledPoints = GetUnControlledPoints(gridSectors, controlledPoints, grid);

                Vector3 rotation = grid.GetRotation();
                
                // Body and outline are built separately, each with its own HexGridMeshData, from
                // the same two point sets.
                MeshData body = CreateHexBody(grid, controlledPoints, uncontrolledPoints);
                MeshData outline = CreateHexOutline(grid, controlledPoints, uncontrolledPoints);
                GameObject gridObject = CreateGridRenderer(grid, body, outline, rotation);
                _grids.Add(gridObject);
            }
        }

        private GameObject CreateGridRenderer(GlobeGrids grid, MeshData body, MeshData outline, Vector3 rotation)
        {
            GameObject gridObject = new GameObject(grid.Name);
            gridObject.layer = gameObject.layer;
            Mesh mesh = _meshCreator.Create(new[]{body, outline});
            MeshFilter meshFilter = gridObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            MeshRenderer meshRenderer = gridObject.AddComponent<MeshRenderer>();
            meshRenderer.materials = new[] {_hexMaterial, _hexOutlineMaterial};
            // worldPositionStays false keeps the mesh in the parent's local space, and the grid's
            // Euler rotation is then applied as a local rotation on top of it.
            gridObject.transform.SetParent(transform, false);

            Quaternion rotationQuat = Quaternion.Euler(rotation);
            gridObject.transform.localRotation = rotationQuat;
            return gridObject;
        }

        /// <summary>
        /// Builds outline-only geometry, and order matters because SetOutline overwrites an edge's
        /// width, colour and priority. Controlled hexes first get all six edges, sector-type
        /// outlines then replace those, then the uncontrolled area border is applied, and finally
        /// the controlled area border wins on any edge it touches. Uncontrolled hexes are added
        /// without edges so they exist when SetAreaOutline and neighbour outlines look for them.
        /// </summary>
        private MeshData CreateHexOutline(GlobeGrids grid, List<Vector2Int> controlledPoints, List<Vector2Int> uncontrolledPoints)
        {
            HexGridMeshData gridMesh = new HexGridMeshData();
            GlobePointSettings controlledSectorSettings = _settingsProvider.GetSectorSettings(GlobeSectorType.ControlledSector);
            foreach (var controlledPoint in controlledPoints)
            {
                // false marks the hex as outline-only; AddHex keeps the first flag for a position,
                // so later adds cannot turn it into a full hex.
                gridMesh.AddHex(controlledPoint, false);
                gridMesh.SetAllEdgeOutline(controlledPoint, controlledSectorSettings.OutlineWidth, controlledSectorSettings.OutlineColor, controlledSectorSettings.DrawPriority);
            }

            foreach (var uncontrolledPoint in uncontrolledPoints)
            {
                gridMesh.AddHex(uncontrolledPoint, false);
            }
            
            foreach (GlobeSectorType sectorType in GlobeSectorTypeExt.AllSectors)
            {
                AddHexesOutline(grid, gridMesh, controlledPoints, sectorType);
            }
            
            GlobePointSettings settings = _settingsProvider.GetSectorSettings(GlobeSectorType.NotControlledSector);
            gridMesh.SetAreaOutline(uncontrolledPoints, settings.OutlineWidth, settings.OutlineColor, settings.DrawPriority);
            gridMesh.SetAreaOutline(controlledPoints, _controlledAreaWidth, _controlledAreaColor, _controlledAreaDrawPriority);
            return _meshCreator.Generate(gridMesh);
        }


        /// <summary>
        /// Builds filled hexes: controlled and uncontrolled points get their base colours, then
        /// each sector type recolours its own points. Because AddHex ignores positions already
        /// present and SetHexColor overwrites, the last sector type in AllSectors to touch a
        /// position decides its colour.
        /// </summary>
        private MeshData CreateHexBody(GlobeGrids grid, List<Vector2Int> controlledPoints, List<Vector2Int> uncontrolledPoints)
        {
            HexGridMeshData gridMesh = new HexGridMeshData();
            GlobePointSettings controlledSectorSettings = _settingsProvider.GetSectorSettings(GlobeSectorType.ControlledSector);
            foreach (var controlledPoint in controlledPoints)
            {
                gridMesh.AddHex(controlledPoint, true);
                gridMesh.SetHexColor(controlledPoint, controlledSectorSettings.Color);
            }

            GlobePointSettings notControlledSectorSettings = _settingsProvider.GetSectorSettings(GlobeSectorType.NotControlledSector);
            foreach (var uncontrolledPoint in uncontrolledPoints)
            {
                gridMesh.AddHex(uncontrolledPoint, true);
                gridMesh.SetHexColor(uncontrolledPoint, notControlledSectorSettings.Color);
            }
            
            foreach (GlobeSectorType sectorType in GlobeSectorTypeExt.AllSectors)
            {
                AddHexes(grid, gridMesh, controlledPoints, sectorType);
            }
            
            return _meshCreator.Generate(gridMesh);
        }

        
        
        /// <summary>
        /// Outlines each sector of the given type on this grid that is controlled, or every such
        /// sector if the type may draw on non-controlled area. A sector not yet in the mesh is
        /// added outline-only. With ShouldAffectNeighbourOutline, the shared edges of existing
        /// neighbouring hexes are restyled too, so the border shows on both sides.
        /// </summary>
        private void AddHexesOutline(GlobeGrids grid, HexGridMeshData gridMesh, List<Vector2Int> controlledPoints, GlobeSectorType type)
        {
            GlobePointSettings settings = _settingsProvider.GetSectorSettings(type);
            List<int> globePoints = _globePointsProvider.GetUserGlobePoints(type);
            foreach (var sectorId in globePoints)
            {
                Vector2Int position = GetSectorPosition(sectorId);
                GlobeSectors sector = _storage.GlobeSectors[sectorId];
                bool isPositionControlled = controlledPoints.Contains(position) || settings.CanDrawOnNonControlledArea;
                if (sector.Grid == grid && isPositionControlled)
                {
                    gridMesh.AddHex(position, false);
                    gridMesh.SetAllEdgeOutline(position, settings.OutlineWidth, settings.OutlineColor, settings.DrawPriority);
                    if (settings.ShouldAffectNeighbourOutline)
                    {
                        gridMesh.SetOutlineForNeighbours(position, settings.OutlineWidth, settings.OutlineColor, settings.DrawPriority);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds filled, coloured hexes for sectors of the given type on this grid. A sector is
        /// drawn when its position is controlled or its settings allow drawing on non-controlled
        /// area, and a null settings entry makes the whole type contribute nothing.
        /// </summary>
        private void AddHexes(GlobeGrids grid, HexGridMeshData gridMesh, List<Vector2Int> controlledPoints, GlobeSectorType type)
        {
            List<int> globePoints = _globePointsProvider.GetUserGlobePoints(type);
            GlobePointSettings settings = _settingsProvider.GetSectorSettings(type);
            foreach (int sectorId in globePoints)
            {
                GlobeSectors sector = _storage.GlobeSectors[sectorId];
                if (settings != null)
                {
                    if (sector.Grid != grid)
                    {
                        continue;
                    }
                    
                    Vector2Int position = new Vector2Int(sector.X, sector.Y);
                    bool isControlled = controlledPoints.Contains(position);
                    bool isCurrentGrid = settings.CanDrawOnNonControlledArea && _storage.GlobeSectors[sectorId].Grid == grid;
                    // Example: an uncontrolled sector whose type has CanDrawOnNonControlledArea
                    // false is skipped; with the flag true it is drawn.
                    if (!isControlled && !isCurrentGrid)
                    {
                        continue;
                    }

                    gridMesh.AddHex(position, true);
                    gridMesh.SetHexColor(position, settings.Color);
                }
            }
        }

        private Vector2Int GetSectorPosition(int sectorId)
        {
            GlobeSectors globeSector = _storage.GlobeSectors[sectorId];
            return new Vector2Int(globeSector.X, globeSector.Y);
        }
        
        private GlobeSectors GetSector(int sectorId)
        {
            return _storage.GlobeSectors[sectorId];
        }
        
        /// <summary>
        /// Returns this grid's sector positions that are neither controlled nor occupied by a
        /// Mission, AdditionalMission, EnemyBase, Tournament, Revenge or EnemyBaseNotReachable
        /// point. Example: grid sectors at (0,0), (1,0) and (2,0), with (0,0) controlled and a
        /// mission at (2,0), give [(1,0)].
        /// </summary>
        private List<Vector2Int> GetUnControlledPoints(List<GlobeSectors> gridSectors, List<Vector2Int> controlledPoints, GlobeGrids grid)
        {
            List<Vector2Int> uncontrolledPoints = new List<Vector2Int>();
            
            List<GlobeSectors> playerSectors = new List<GlobeSectors>();
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.Mission).Select(GetSector));
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.AdditionalMission).Select(GetSector));
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.EnemyBase).Select(GetSector));
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.Tournament).Select(GetSector));
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.Revenge).Select(GetSector));
            playerSectors.AddRange(_globePointsProvider.GetUserGlobePoints(GlobeSectorType.EnemyBaseNotReachable).Select(GetSector));

            // Deferred query: each Contains call below re-runs the grid filter over playerSectors.
            IEnumerable<Vector2Int> playerSectorsPositions = playerSectors.Where(sec => sec.Grid == grid).Select(sec => new Vector2Int(sec.X, sec.Y));
            
            foreach (var globePosition in gridSectors)
            {
                Vector2Int sectorPosition = new Vector2Int(globePosition.X, globePosition.Y);
                if (controlledPoints.Contains(sectorPosition) || playerSectorsPositions.Contains(sectorPosition))
                {
                    continue;
                }
                uncontrolledPoints.Add(sectorPosition);
            }

            return uncontrolledPoints;
        }
        
        /// <summary>
        /// Positions of passed-mission sectors on this grid; they form the controlled area used by
        /// both mesh passes.
        /// </summary>
        private List<Vector2Int> GetControlledPoints(GlobeGrids grid)
        {
            List<Vector2Int> controlledPoints = new List<Vector2Int>();
            List<int> passedMissionsPoints = _globePointsProvider.GetPassedMissionsPoints();
            foreach (var pointId in passedMissionsPoints)
            {
                GlobeSectors globeSector = _storage.GlobeSectors[pointId];
                if (globeSector.Grid == grid)
                {
                    controlledPoints.Add(new Vector2Int(globeSector.X, globeSector.Y));    
                }
            }

            return controlledPoints;
        }
    }
}
