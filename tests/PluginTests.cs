/*
 * Tests that the plugin starts only on a client and draws nothing on a dedicated server. They also
 * check that the current biome's localized name sits in a fixed rectangle below the minimap, that
 * a setting hides it, and that a biome change shows only after the refresh interval.
 */
using UnityEngine;
using Xunit;

namespace CyvaNia.BiomeBorders.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsOnAClientAndStaysIdleOnADedicatedServer()
        {
            var client = new Host();
            Assert.Contains("ready", client.Log.ToString());
            // A server host logs no ready message and draws nothing, even in small-map mode.
            var server = new Host(true);
            server.Map.m_mode = Minimap.MapMode.Small;
            server.Frame(0.1f);
            Assert.DoesNotContain("ready", server.Log.ToString());
            Assert.Empty(GUI.drawn);
        }

        [Fact]
        public void DrawsTheLocalizedCurrentBiomeJustBelowTheMinimap()
        {
            var host = new Host();
            host.Map.m_mode = Minimap.MapMode.Small;
            host.Frame(0.1f);
            var label = Assert.Single(GUI.drawn);
            Assert.Equal("Wiese", label.Value);
            // The label is 200 by 24 pixels, placed at 500, 300.
            Assert.Equal(new Rect(500f, 300f, 200f, 24f), label.Key);
        }

        [Fact]
        public void DrawsNoCurrentBiomeWhenTheSettingIsOff()
        {
            var host = new Host();
            host.Map.m_mode = Minimap.MapMode.Small;
            host.Setting("ShowCurrentBiome").Value = false;
            host.Frame(0.1f);
            Assert.Empty(GUI.drawn);
        }

        [Fact]
        public void ShowsABiomeChangeOnlyAfterTheQuarterSecondRefresh()
        {
            var host = new Host();
            host.Map.m_mode = Minimap.MapMode.Small;
            host.Frame(0.1f);
            host.Player.m_biome = Heightmap.Biome.BlackForest;
            // The first frame read the biome; 0.2 s later is still under a quarter second, so the
            // old name stays, while 0.3 s passes it.
            host.Frame(0.2f);
            Assert.Equal("Wiese", Assert.Single(GUI.drawn).Value);
            host.Frame(0.1f);
            Assert.Equal("Schwarzwald", Assert.Single(GUI.drawn).Value);
        }
    }
}
