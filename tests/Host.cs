using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in engine's time, screen, GUI and game singletons are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaNia.BiomeBorders.Tests
{
    /// <summary>
    /// A game in the stand-in engine with the plug-in added as the loader adds it: a player in the meadows, the
    /// minimap's image at screen (500..700, 300..500) and the large map's at (0..400, 0..400) on an 800 by 600 screen.
    /// </summary>
    internal sealed class Host
    {
        internal readonly Minimap Map;
        internal readonly Player Player;
        internal readonly GameObject Loader = new GameObject("Loader");
        internal readonly StringWriter Log = new StringWriter();

        internal Host(bool batchMode = false)
        {
            Console.SetOut(Log);
            Application.isBatchMode = batchMode; Screen.width = 800; Screen.height = 600;
            var words = Localization.instance.words;
            words["$biome_meadows"] = "Wiese"; words["$biome_swamp"] = "Sumpf"; words["$biome_blackforest"] = "Schwarzwald";
            Map = new GameObject("Minimap").AddComponent<Minimap>();
            Map.m_mapImageSmall = Image(new Rect(500f, 300f, 200f, 200f)); Map.m_mapImageLarge = Image(new Rect(0f, 0f, 400f, 400f));
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player; Player.m_biome = Heightmap.Biome.Meadows;
            Loader.AddComponent<BiomeBordersPlugin>();
        }

        internal RectTransform Large { get { return Map.m_mapImageLarge.rectTransform; } }

        /// <summary>
        /// Opens the large map on a texture whose row y is rows[y], counted from the bottom as the game stores it:
        /// M is Meadows, S is Swamp and any other letter a colour of no biome. Every cell is explored.
        /// </summary>
        internal void Paint(params string[] rows)
        {
            var width = rows[0].Length; var pixels = new Color32[width * rows.Length];
            for (var i = 0; i < pixels.Length; i++)
            {
                var cell = rows[i / width][i % width];
                pixels[i] = cell == 'M' ? Map.GetPixelColor(Heightmap.Biome.Meadows) : cell == 'S' ? Map.GetPixelColor(Heightmap.Biome.Swamp) : new Color(0.5f, 0.5f, 0.5f);
            }
            Map.m_mapTexture = new Texture2D(width, rows.Length); Map.m_mapTexture.SetPixels32(pixels);
            Map.m_explored = Enumerable.Repeat(true, pixels.Length).ToArray(); Map.m_exploredOthers = new bool[pixels.Length];
            Map.m_hasGenerated = true; Map.m_mode = Minimap.MapMode.Large;
        }

        /// <summary>
        /// The grid builds on another thread, so this runs frames until the borders or a warning appear, for at
        /// most two seconds, and returns the number of border quads, or -1 when there is no border object.
        /// </summary>
        internal int Borders()
        {
            for (var i = 0; i < 200 && Large.childCount == 0 && !Log.ToString().Contains("Warning"); i++) { Thread.Sleep(10); Frame(0.02f); }
            Frame(0.02f);
            return Large.childCount == 0 ? -1 : Large.GetChild(0).gameObject.GetComponent<Graphic>().mesh.currentVertCount / 4;
        }

        internal ConfigEntry<bool> Setting(string key) { return Loader.GetComponent<BiomeBordersPlugin>().Config.Bind("Display", key, true, string.Empty); }

        internal void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            Loader.SendMessage("LateUpdate");
            Event.current = new Event { type = EventType.Repaint };
            Loader.SendMessage("OnGUI");
        }

        private static RawImage Image(Rect screen)
        {
            var image = new GameObject("Image", typeof(RectTransform)).AddComponent<RawImage>();
            image.rectTransform.position = new Vector3(screen.x, screen.y); image.rectTransform.rect = new Rect(0f, 0f, screen.width, screen.height);
            image.uvRect = new Rect(0f, 0f, 1f, 1f);
            return image;
        }
    }
}
