// Stand-in for the game's own assembly (assembly_valheim.dll): the map, player, biome and localization members that
// the plug-in binds by reflection. The host does the game's part: it sets the map's mode, images, texture and
// exploration, the player's biome and the translated words, so those members are public here.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance { get; private set; }
    public MapMode m_mode;
    public RawImage m_mapImageSmall, m_mapImageLarge;
    public Texture2D m_mapTexture;
    public bool[] m_explored, m_exploredOthers;
    public bool m_showSharedMapData, m_hasGenerated;

    private void Awake() { instance = this; }

    /// <summary>
    /// Each biome bit gets a colour of its own: bits 0 to 3 in red, 4 to 7 in green, 8 and 9 in blue, so Swamp (2)
    /// is (2/15, 0, 0) and Ocean (256) is (0, 0, 1/3).
    /// </summary>
    public Color GetPixelColor(Heightmap.Biome biome)
    {
        var bits = (int)biome;
        return new Color((bits & 15) / 15f, (bits >> 4 & 15) / 15f, (bits >> 8) / 3f);
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Heightmap.Biome m_biome;
    public Heightmap.Biome GetCurrentBiome() { return m_biome; }
}

public class Heightmap
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    public readonly Dictionary<string, string> words = new Dictionary<string, string>();
    public string Localize(string text) { string word; return words.TryGetValue(text, out word) ? word : text; }
}
