using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace CyvaNia.BiomeBorders
{
    /// <summary>
    /// The game's map API, bound by name so the plug-in builds without the game's assembly. Every member is looked
    /// up in the constructor, so a game update that renames one fails once in Awake instead of in every frame.
    /// </summary>
    internal sealed class GameMap
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly PropertyInfo _minimap, _localization;
        private readonly FieldInfo _player, _mode, _small, _large, _texture, _explored, _exploredOthers, _shared, _generated;
        private readonly MethodInfo _pixelColor, _currentBiome, _localize;
        private readonly Type _biome;
        private readonly object _smallMode, _largeMode;

        internal GameMap()
        {
            var minimap = Type.GetType("Minimap, assembly_valheim", true);
            var player = Type.GetType("Player, assembly_valheim", true);
            var localization = Type.GetType("Localization, assembly_valheim", true);
            _biome = Type.GetType("Heightmap+Biome, assembly_valheim", true);
            var mode = Require(minimap.GetNestedType("MapMode", Members), minimap, "MapMode");
            _smallMode = Enum.Parse(mode, "Small"); _largeMode = Enum.Parse(mode, "Large");
            _minimap = Require(minimap.GetProperty("instance", Members), minimap, "instance");
            _mode = Field(minimap, "m_mode"); _small = Field(minimap, "m_mapImageSmall"); _large = Field(minimap, "m_mapImageLarge");
            _texture = Field(minimap, "m_mapTexture"); _explored = Field(minimap, "m_explored"); _exploredOthers = Field(minimap, "m_exploredOthers");
            _shared = Field(minimap, "m_showSharedMapData"); _generated = Field(minimap, "m_hasGenerated");
            _pixelColor = Method(minimap, "GetPixelColor", _biome);
            _player = Field(player, "m_localPlayer");
            _currentBiome = Method(player, "GetCurrentBiome");
            _localization = Require(localization.GetProperty("instance", Members), localization, "instance");
            _localize = Method(localization, "Localize", typeof(string));
        }

        internal Component Minimap { get { return (Component)_minimap.GetValue(null, null); } }
        internal Component Player { get { return (Component)_player.GetValue(null); } }
        internal bool IsSmall(Component map) { return Equals(_mode.GetValue(map), _smallMode); }
        internal bool IsLarge(Component map) { return Equals(_mode.GetValue(map), _largeMode); }
        internal RectTransform SmallRect(Component map) { return ((RawImage)_small.GetValue(map)).rectTransform; }
        internal bool Ready(Component map) { return (bool)_generated.GetValue(map); }
        internal Texture2D Texture(Component map) { return (Texture2D)_texture.GetValue(map); }
        internal bool SharedVisible(Component map) { return (bool)_shared.GetValue(map); }

        /// <summary>
        /// None means the player stands nowhere known yet, which shows no text rather than a token.
        /// </summary>
        internal string CurrentBiome(Component player)
        {
            var biome = _currentBiome.Invoke(player, null);
            return Convert.ToInt32(biome) == 0 ? string.Empty : LocalizedBiome(biome.ToString());
        }

        internal bool TryReadLargeView(Component map, out RectTransform large, out Rect uv)
        {
            var image = (RawImage)_large.GetValue(map);
            large = image != null ? image.rectTransform : null;
            uv = image != null ? image.uvRect : default(Rect);
            return image != null;
        }

        internal ExploredPixels Exploration(Component map, bool shared, int size)
        {
            return new ExploredPixels(_explored.GetValue(map), shared ? _exploredOthers.GetValue(map) : null, size);
        }

        /// <summary>
        /// Only single-bit values are biomes; combined ones are skipped. Biome numbers follow the enum order from
        /// 1, so with None, Meadows and Swamp names is { null, "Meadows", "Swamp" } and Swamp's colour maps to 2.
        /// </summary>
        internal Dictionary<int, byte> ReadPalette(Component map, out string[] names)
        {
            var palette = new Dictionary<int, byte>();
            var biomes = new List<string> { null };
            foreach (var biome in Enum.GetValues(_biome))
            {
                var bits = Convert.ToInt32(biome);
                if (bits == 0 || (bits & (bits - 1)) != 0) continue;
                Color32 color = (Color)_pixelColor.Invoke(map, new[] { biome });
                palette[ColorKey(color.r, color.g, color.b)] = (byte)biomes.Count;
                biomes.Add(biome.ToString());
            }
            names = biomes.ToArray();
            return palette;
        }

        internal string LocalizedBiome(string name)
        {
            return (string)_localize.Invoke(_localization.GetValue(null, null), new object[] { "$biome_" + name.ToLowerInvariant() });
        }

        /// <summary>
        /// Alpha is left out because the map texture's biome colours are opaque. (1, 2, 3) gives 0x010203.
        /// </summary>
        internal static int ColorKey(byte r, byte g, byte b) { return r << 16 | g << 8 | b; }

        private static FieldInfo Field(Type type, string name) { return Require(type.GetField(name, Members), type, name); }
        private static MethodInfo Method(Type type, string name, params Type[] parameters) { return Require(type.GetMethod(name, Members, null, parameters, null), type, name); }

        private static T Require<T>(T member, Type type, string name) where T : class
        {
            if (member == null) throw new MissingMemberException(type.FullName, name);
            return member;
        }
    }
}
