/*
 * Tests that each explored biome region gets one localized name drawn inside the large map, that
 * names disappear when the setting is off, and that label search skips small regions, orders by
 * size and counts large views in coarse blocks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CyvaNia.BiomeBorders.Tests
{
    public class NameTests
    {
        [Fact]
        public void NamesTheExploredRegionsInsideTheLargeMapUnlessTheSettingIsOff()
        {
            var host = new Host();
            host.Paint("MMMMSSSS", "MMMMSSSS", "MMMMSSSS", "MMMMSSSS");
            host.Borders();
            Assert.Equal(new[] { "Sumpf", "Wiese" }, GUI.drawn.Select(delegate(KeyValuePair<Rect, string> label) { return label.Value; }).OrderBy(delegate(string name) { return name; }));
            // Each label's centre must fall inside the large map's drawn area.
            foreach (var label in GUI.drawn) Assert.True(new Rect(0f, 200f, 400f, 400f).Contains(new Vector2(label.Key.x + label.Key.width / 2f, label.Key.y + label.Key.height / 2f)));
            host.Setting("ShowBiomeNames").Value = false;
            host.Frame(0.02f);
            Assert.Empty(GUI.drawn);
        }

        [Fact]
        public void VisibleLabelsSkipSmallRegionsPutTheLargestFirstAndCoarsenLargeViews()
        {
            var labels = new List<BiomeLabel>();
            // Per row, biome 1 has four cells, biome 2 two and biome 3 one, so biome 3 is skipped
            // and biome 1 comes first.
            new BiomeAtlas(7, 2, new byte[] { 2, 2, 1, 1, 1, 1, 3, 2, 2, 1, 1, 1, 1, 3 }).VisibleLabels(new PixelBounds(0, 0, 7, 2), new ExploredPixels(Enumerable.Repeat(true, 14).ToArray(), null, 14), labels);
            Assert.Equal(new[] { 1, 2 }, labels.Select(delegate(BiomeLabel label) { return (int)label.Biome; }));
            // The reused list ends with one label, so VisibleLabels replaces earlier results
            // instead of adding to them.
            new BiomeAtlas(300, 200, Enumerable.Repeat((byte)1, 60000).ToArray()).VisibleLabels(new PixelBounds(0, 0, 300, 200), new ExploredPixels(Enumerable.Repeat(true, 60000).ToArray(), null, 60000), labels);
            // The area counts whole 8×8 blocks: 300/8 → 37 and 200/8 → 25, giving 59200 instead of
            // 60000.
            Assert.Equal(37 * 25 * 8 * 8, Assert.Single(labels).Area);
        }
    }
}
