using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyvaNia.BiomeBorders.Example
{
    /// <summary>
    /// Does the mod loader's part (a GameObject that gets the plug-in) and the game's (a player and the map's
    /// images) in the stand-in engine, then drives frames as the engine would and prints what the plug-in draws.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Screen.width = 1280; Screen.height = 720;
            var words = Localization.instance.words;
            words["$biome_meadows"] = "Meadows"; words["$biome_blackforest"] = "Black Forest";
            var map = new GameObject("Minimap").AddComponent<Minimap>();
            map.m_mapImageSmall = Image(new Vector3(1160f, 600f), 200f);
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
        }

        private static RawImage Image(Vector3 centre, float size)
        {
            var image = new GameObject("Image", typeof(RectTransform)).AddComponent<RawImage>();
            image.rectTransform.position = centre; image.rectTransform.rect = new Rect(-size / 2f, -size / 2f, size, size);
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
