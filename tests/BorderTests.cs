/*
 * Tests that border quads are drawn only between explored cells of different known biomes, and
 * that others' exploration counts only while shared map data is shown. They also check that the
 * border object follows map mode, settings and destruction, and that a palette-less texture warns
 * once. Two tests run edge finding and projection on small worked inputs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CyvaNia.BiomeBorders.Tests
{
    public class BorderTests
    {
        /// <summary>
        /// Borders: M|S in rows 0 and 1, M under S twice in row 3; the unknown cells (.) border nothing.
        /// </summary>
        private static readonly string[] Rows = { "MMSS", "MMSS", "MM..", "SSSS" };

        [Fact]
        public void DrawsOneQuadPerBorderBetweenExploredKnownBiomes()
        {
            var host = new Host();
            host.Paint(Rows);
            Assert.Equal(4, host.Borders());
            // Clearing one explored flag drops the count from four to three after a frame, so this
            // pixel touches exactly one border.
            host.Map.m_explored[12] = false;
            host.Frame(0.6f);
            Assert.Equal(3, host.Borders());
        }

        [Fact]
        public void CountsOthersExplorationOnlyWhileTheMapShowsSharedData()
        {
            var host = new Host();
            host.Paint(Rows);
            // Own exploration moves to the others' array, so borders count only once shared map
            // data is shown.
            host.Map.m_exploredOthers = host.Map.m_explored; host.Map.m_explored = new bool[16];
            Assert.Equal(0, host.Borders());
            host.Map.m_showSharedMapData = true;
            Assert.Equal(4, host.Borders());
        }

        [Fact]
        public void HidesBordersWhenTheMapClosesOrTheSettingIsOff()
        {
            var host = new Host();
            host.Paint(Rows);
            // The first draw creates the border object as child 0 of the large map.
            host.Borders();
            host.Map.m_mode = Minimap.MapMode.Small;
            host.Frame(0.02f);
            Assert.False(host.Large.GetChild(0).gameObject.activeSelf);
            host.Map.m_mode = Minimap.MapMode.Large;
            host.Frame(0.02f);
            Assert.True(host.Large.GetChild(0).gameObject.activeSelf);
            host.Setting("ShowBorders").Value = false;
            host.Frame(0.02f);
            Assert.False(host.Large.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void DrawsNothingAndWarnsOnceForATextureWithoutPaletteColours()
        {
            var host = new Host();
            host.Paint("....", "....");
            // -1 means no borders were drawn; two parts from the split mean the warning was logged
            // exactly once, even after a 20-second frame.
            Assert.Equal(-1, host.Borders());
            host.Frame(20f);
            Assert.Equal(-1, host.Borders());
            Assert.Equal(2, host.Log.ToString().Split("does not contain the known biome palette").Length);
        }

        [Fact]
        public void OnDestroyRemovesTheBorderObject()
        {
            var host = new Host();
            host.Paint(Rows);
            host.Borders();
            host.Loader.SendMessage("OnDestroy");
            Assert.Equal(0, host.Large.childCount);
        }

        [Fact]
        public void VisibleEdgesKeepTheRightAndTopLinesAndDropWhatLiesOutside()
        {
            // Rows read 1122, 1122, 2211, 2211, so the 2×2 bounds hold only biome 1 and keep just
            // the 1|2 edges on line x=2 and the 1-over-2 edges on line y=2, dropping the 2|1 edges
            // beyond.
            var atlas = new BiomeAtlas(4, 4, new byte[] { 1, 1, 2, 2, 1, 1, 2, 2, 2, 2, 1, 1, 2, 2, 1, 1 });
            var edges = new List<BiomeEdge>();
            atlas.VisibleEdges(new PixelBounds(0, 0, 2, 2), new ExploredPixels(Enumerable.Repeat(true, 16).ToArray(), null, 16), edges);
            Assert.Equal(new[] { "2,0|", "2,1|", "0,2-", "1,2-" }, edges.ConvertAll(delegate(BiomeEdge edge) { return edge.X + "," + edge.Y + (edge.Vertical ? "|" : "-"); }));
        }

        [Fact]
        public void PixelProjectionMatchesTheWorkedExample()
        {
            var projection = new PixelProjection(2048, 2048, 0.25f, 0f, 0.5f, 1f, 10f, 0f, 1024f, 2048f);
            // The expected values follow from the arguments: 0.25×2048 = 512, (0.25+0.5)×2048 =
            // 1536, and 98 = 10 + (600 − 512).
            Assert.Equal(98f, projection.X(600f));
            Assert.Equal(512, projection.Bounds.Left);
            Assert.Equal(1536, projection.Bounds.Right);
        }
    }
}
