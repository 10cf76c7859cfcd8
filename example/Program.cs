using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace CyvaNia.BiomeBorders.Example
{
    /// <summary>
    /// Does the mod loader's part (a GameObject that gets the plug-in) and the game's (a player, the map's images
    /// and a 32 by 32 map) in the stand-in engine, then drives frames as the engine would and prints what the
    /// plug-in draws. The map has Meadows in the west, Black Forest in the east and Swamp in rows 24 and up; rows 0
    /// to 25 are explored, which gives 24 vertical and 32 horizontal border segments.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Screen.width = 1280; Screen.height = 720;
            var words = Localization.instance.words;
            words["$biome_meadows"] = "Meadows"; words["$biome_blackforest"] = "Black Forest"; words["$biome_swamp"] = "Swamp";
            var map = new GameObject("Minimap").AddComponent<Minimap>();
            map.m_mapImageSmall = Image(new Vector3(1160f, 600f), 200f);
            map.m_mapImageLarge = Image(new Vector3(640f, 360f), 640f);
            var pixels = new Color32[32 * 32];
            map.m_explored = new bool[pixels.Length]; map.m_exploredOthers = new bool[pixels.Length];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = map.GetPixelColor(i / 32 >= 24 ? Heightmap.Biome.Swamp : i % 32 < 16 ? Heightmap.Biome.Meadows : Heightmap.Biome.BlackForest);
                map.m_explored[i] = i / 32 < 26;
            }
            map.m_mapTexture = new Texture2D(32, 32); map.m_mapTexture.SetPixels32(pixels); map.m_hasGenerated = true;
            map.m_mode = Minimap.MapMode.Small;
            var player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = player; player.m_biome = Heightmap.Biome.Meadows;
            var loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<BiomeBordersPlugin>();
            Frame(loader, 0.02f);
            Print("Under the minimap");
            player.m_biome = Heightmap.Biome.BlackForest;
            Frame(loader, 0.3f);
            Print("After walking on");
            map.m_mode = Minimap.MapMode.Large;
            // The biome grid builds on another thread; the borders appear on a later frame.
            var large = map.m_mapImageLarge.rectTransform;
            for (var i = 0; i < 200 && large.childCount == 0; i++) { Thread.Sleep(10); Frame(loader, 0.02f); }
            var borders = large.childCount == 0 ? 0 : large.GetChild(0).gameObject.GetComponent<Graphic>().mesh.currentVertCount / 4;
            Console.WriteLine("Border segments on the large map: " + borders);
            Print("Name on the large map");
        }

        private static RawImage Image(Vector3 centre, float size)
        {
            var image = new GameObject("Image", typeof(RectTransform)).AddComponent<RawImage>();
            image.rectTransform.position = centre; image.rectTransform.rect = new Rect(-size / 2f, -size / 2f, size, size);
            image.uvRect = new Rect(0f, 0f, 1f, 1f);
            return image;
        }

        private static void Frame(GameObject loader, float seconds)
        {
            Time.unscaledTime += seconds;
            loader.SendMessage("LateUpdate");
            Event.current = new Event { type = EventType.Repaint };
            loader.SendMessage("OnGUI");
        }

        private static void Print(string title)
        {
            foreach (var label in GUI.drawn) Console.WriteLine(title + ": \"" + label.Value + "\" in " + label.Key);
        }
    }
}
