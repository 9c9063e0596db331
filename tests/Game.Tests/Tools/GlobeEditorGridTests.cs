/*
 * Exercises GlobeEditorGrid's hex model directly and through the editor scene's text commands.
 * NewGrid resets the engine loop and seeds the id generator at 5, so ids are predictable. Creating
 * a grid adds one hex and surrounds it with potential neighbours. Loading or clicking then
 * switches hexes between added and potential. The scene test drives the editor with Program.Apply
 * and runs frames between commands.
 */
using System.Linq;
using Example;
using Tools.GlobeHexEditor;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class GlobeEditorGridTests
    {
        static GlobeEditorGrid NewGrid()
        {
            EngineLoop.Reset();
            // With the last id at 5, the first created hex takes 6, which the first test asserts.
            HexIdGenerator.SetLastId(5);
            var grid = new GameObject("Grid").AddComponent<GlobeEditorGrid>();
            grid.Initialize(10f, 0.45f, new Material(Shader.Find("Unlit/Color")));
            return grid;
        }

        [Fact]
        public void NewHexGetsTheNextIdAndSixPotentialNeighbours()
        {
            var grid = NewGrid();

            grid.CreateNew();

            var hex = Assert.Single(grid.Hexes);
            Assert.Equal(6, hex.Id);
            Assert.True(hex.IsAddedHex);
            // Column 0 is even, so its diagonal neighbours sit one row down: (1,-1) and (-1,-1)
            // exist, while (1,1) does not.
            Assert.True(grid.HasHex(0, 1) && grid.HasHex(0, -1) && grid.HasHex(1, 0) && grid.HasHex(-1, 0));
            Assert.True(grid.HasHex(1, -1) && grid.HasHex(-1, -1));
            Assert.False(grid.HasHex(1, 1));
            // Hex 6 and its six potential neighbours account for ids 6 to 12, so the next id is
            // 13.
            Assert.Equal(13, HexIdGenerator.GetNextId());
        }

        [Fact]
        public void LoadingASavedHexOverAPotentialOnePromotesItWithTheSavedId()
        {
            var grid = NewGrid();
            grid.CreateNew();

            // Position (1,0) already holds a potential hex, so the saved hex takes its place
            // instead of adding a second one, and the count stays at 2.
            grid.LoadHex(100, 1, 0);

            Assert.Equal(2, grid.Hexes.Count);
            var loaded = grid.Hexes.Single(h => h.X == 1 && h.Y == 0);
            Assert.Equal(100, loaded.Id);
            // An odd column's diagonal neighbours sit one row up.
            Assert.True(grid.HasHex(2, 1));
            Assert.False(grid.HasHex(2, -1));
        }

        [Fact]
        public void ClickingAnAddedHexMakesItPotentialAgain()
        {
            var grid = NewGrid();
            grid.CreateNew();
            var hex = grid.Hexes[0];

            grid.OnClick(hex);

            // The hex leaves Hexes but stays on the grid as a potential one.
            Assert.Empty(grid.Hexes);
            Assert.False(hex.IsAddedHex);
            Assert.True(grid.HasHex(hex));
        }

        // The editor's scene from the start: "Add new grid" puts a grid with its hex [0,0] on the globe, and a tap on its
        // potential neighbour [0,1] adds that hex, with its own neighbours ([0,2]).
        [Fact]
        public void EditorAddsAGridAndTheTappedHex()
        {
            EngineLoop.Reset();
            // Both resets are repeated in finally so the scene's loop and channels don't leak into
            // other tests.
            CommandsStreams.ResetChans();
            try
            {
                ToolScenes.Start(typeof(GlobeEditor));
                Program.Apply("click Add new grid");
                // Each command is followed by frames so that what it starts has run before the
                // grid is read.
                EngineLoop.RunFrame();
                Program.Apply("tap Hex [0,1]");
                EngineLoop.RunFrame();
                EngineLoop.RunFrame();

                var grid = Object.FindObjectOfType<GlobeEditorGrid>();
                Assert.Equal(new[] { "Hex [0,0]", "Hex [0,1]" }, grid.Hexes.Select(hex => hex.name));
                Assert.True(grid.HasHex(0, 2));
            }
            finally
            {
                EngineLoop.Reset();
                CommandsStreams.ResetChans();
            }
        }
    }
}
