/*
 * Turns the world map texture into a grid of biome bytes on a background task, then each frame
 * picks out the biome boundaries and region labels that fall inside the visible, explored part of
 * the large map. BiomeAtlas holds the grid and its precomputed edges, ExploredPixels wraps the
 * game's fog data, and PixelProjection maps texture pixels to the map's local UI coordinates. The
 * plugin polls the game map in LateUpdate and rebuilds the atlas when the minimap component or
 * texture changes. It recomputes edges only when view geometry or fog changes, and refreshes
 * labels on a short timer. OnGUI draws the current biome and the names during repaint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CyvaNia.BiomeBorders
{
    /// <summary>
    /// A rectangle in texture pixel-corner coordinates: pixels Left..Right-1 and Bottom..Top-1 are
    /// covered, and edge lines may lie on Right or Top.
    /// </summary>
    internal readonly struct PixelBounds
    {
        internal readonly int Left;
        internal readonly int Bottom;
        internal readonly int Right;
        internal readonly int Top;
        internal PixelBounds(int left, int bottom, int right, int top) { Left = left; Bottom = bottom; Right = right; Top = top; }
    }

    /// <summary>
    /// A boundary between two pixels of different known biomes. When Vertical is set, it lies
    /// between (X-1, Y) and (X, Y), which is the line x = X from Y to Y+1. Otherwise it lies
    /// between (X, Y-1) and (X, Y), which is the line y = Y from X to X+1.
    /// </summary>
    internal readonly struct BiomeEdge
    {
        internal readonly int X, Y;
        internal readonly bool Vertical;
        internal BiomeEdge(int x, int y, bool vertical) { X = x; Y = y; Vertical = vertical; }
    }

    /// <summary>
    /// X and Y are the pixel of the chosen sample; Area estimates the region's pixel count as
    /// samples times step squared.
    /// </summary>
    internal readonly struct BiomeLabel
    {
        internal readonly int X, Y, Area; internal readonly byte Biome;
        internal BiomeLabel(int x, int y, byte biome, int area) { X = x; Y = y; Biome = biome; Area = area; }
    }

    /// <summary>
    /// Accepts either bool[] or BitArray for both the player's own and the shared exploration data.
    /// A shared array of the wrong length is ignored, but an own array of the wrong length makes
    /// the whole value invalid.
    /// </summary>
    internal readonly struct ExploredPixels
    {
        private readonly bool[] _ownArray, _sharedArray;
        private readonly BitArray _ownBits, _sharedBits;
        internal readonly bool Valid;

        internal ExploredPixels(object own, object shared, int size)
        {
            _ownArray = own as bool[];
            _ownBits = own as BitArray;
            _sharedArray = shared is bool[] array && array.Length == size ? array : null;
            _sharedBits = shared is BitArray bits && bits.Length == size ? bits : null;
            Valid = _ownArray?.Length == size || _ownBits?.Length == size;
        }

        internal bool Contains(int pixel)
        {
            if (!Valid) return false;
            if (_ownArray != null ? _ownArray[pixel] : _ownBits[pixel]) return true;
            // With no usable shared data, the null-conditional comparison yields false, so only
            // the own array decides.
            return _sharedArray != null ? _sharedArray[pixel] : _sharedBits?[pixel] == true;
        }
    }

    /// <summary>
    /// Biome byte per pixel, where 0 means the colour was not in the palette. Edges are stored row
    /// by row: _rows[y] is the index of row y's first edge and _rows[height] the total, so row y
    /// owns _edges[_rows[y]] up to _rows[y+1]-1.
    /// </summary>
    internal sealed class BiomeAtlas
    {
        private readonly byte[] _biomes;
        private readonly BiomeEdge[] _edges;
        private readonly int[] _rows;
        internal int Width { get; }
        internal int Height { get; }
        internal int KnownPixels { get; }

        internal BiomeAtlas(int width, int height, byte[] biomes, CancellationToken stop = default(CancellationToken))
        {
            // checked makes an overflowing width times height throw instead of wrapping to a size
            // that could match by accident.
            if (width < 1 || height < 1 || biomes.Length != checked(width * height)) throw new ArgumentException("The biome grid dimensions do not match its data.");
            Width = width; Height = height; _biomes = biomes; _rows = new int[height + 1];
            var edges = new List<BiomeEdge>();
            var known = 0;
            for (var y = 0; y < height; y++)
            {
                stop.ThrowIfCancellationRequested();
                _rows[y] = edges.Count;
                for (var x = 0; x < width; x++)
                {
                    var pixel = y * width + x;
                    var biome = biomes[pixel];
                    // Unknown pixels are not counted and never produce edges; IsDifferent also
                    // ignores unknown neighbours, so no border is drawn against unmapped colour.
                    // Example: a row 1,1,2 gives one vertical edge at x = 2.
                    if (biome == 0) continue;
                    known++;
                    if (x > 0 && IsDifferent(biome, biomes[pixel - 1])) edges.Add(new BiomeEdge(x, y, true));
                    if (y > 0 && IsDifferent(biome, biomes[pixel - width])) edges.Add(new BiomeEdge(x, y, false));
                }
            }
            _rows[height] = edges.Count;
            _edges = edges.ToArray();
            KnownPixels = known;
        }

        private static bool IsDifferent(byte biome, byte neighbour) { return neighbour != 0 && biome != neighbour; }

        internal void VisibleEdges(PixelBounds view, ExploredPixels explored, List<BiomeEdge> result)
        {
            result.Clear();
            // An empty or inverted view leaves the list empty.
            if (!explored.Valid || view.Right <= view.Left || view.Top <= view.Bottom) return;
            var first = Math.Max(0, view.Bottom);
            // Top + 1 is used because horizontal edges on the line y = Top belong to row Top.
            var last = Math.Min(Height, view.Top + 1);
            for (var y = first; y < last; y++)
            {
                for (var i = _rows[y]; i < _rows[y + 1]; i++)
                {
                    var edge = _edges[i];
                    // Keeps only edges whose line stays inside the bounds: vertical edges in row
                    // Top would extend past it, and horizontal edges starting at Right would run
                    // past the right side.
                    if (edge.X < view.Left || edge.X > view.Right || (edge.Vertical ? y == view.Top : edge.X == view.Right)) continue;
                    var pixel = y * Width + edge.X;
                    var neighbour = pixel - (edge.Vertical ? 1 : Width);
                    // Both pixels beside the edge must be explored, so boundaries never reveal
                    // anything across the fog.
                    if (explored.Contains(pixel) && explored.Contains(neighbour)) result.Add(edge);
                }
            }
        }

        /// <summary>
        /// Samples the view on a coarse grid, flood-fills same-biome regions of samples, and emits
        /// one label per region of at least four samples, largest first.
        /// </summary>
        internal void VisibleLabels(PixelBounds view, ExploredPixels explored, List<BiomeLabel> result)
        {
            result.Clear();
            if (!explored.Valid) return;
            var step = 1;
            while ((view.Right - view.Left) / step > 70 || (view.Top - view.Bottom) / step > 50) step *= 2;
            var startX = SampleStart(Math.Max(0, view.Left), step);
            var startY = SampleStart(Math.Max(0, view.Bottom), step);
            var endX = Math.Min(Width, view.Right);
            var endY = Math.Min(Height, view.Top);
            if (startX >= endX || startY >= endY) return;
            // Counts sample positions startX, startX+step, and so on below endX. Example: startX
            // 12, endX 40, step 8 gives (39-12)/8+1 = 4 samples at 12, 20, 28 and 36.
            var sampleWidth = (endX - 1 - startX) / step + 1;
            var sampleHeight = (endY - 1 - startY) / step + 1;
            var samples = new byte[sampleWidth * sampleHeight];
            var visited = new bool[samples.Length];
            var queue = new int[samples.Length];
            for (var y = 0; y < sampleHeight; y++)
            {
                for (var x = 0; x < sampleWidth; x++)
                {
                    var source = (startY + y * step) * Width + startX + x * step;
                    // Unexplored samples stay 0, so they split regions and never seed one.
                    if (explored.Contains(source)) samples[y * sampleWidth + x] = _biomes[source];
                }
            }
            // Breadth-first fill over four neighbours. The queue array doubles as the region's
            // member list, count grows as Visit appends, and visited keeps any sample from being
            // queued twice.
            for (var seed = 0; seed < samples.Length; seed++)
            {
                var biome = samples[seed];
                if (biome == 0 || visited[seed]) continue;
                var count = 1; var sumX = 0; var sumY = 0;
                queue[0] = seed; visited[seed] = true;
                for (var cursor = 0; cursor < count; cursor++)
                {
                    var sample = queue[cursor];
                    var localX = sample % sampleWidth;
                    var localY = sample / sampleWidth;
                    sumX += localX; sumY += localY;
                    if (localX > 0) Visit(sample - 1, biome, samples, visited, queue, ref count);
                    if (localX + 1 < sampleWidth) Visit(sample + 1, biome, samples, visited, queue, ref count);
                    if (localY > 0) Visit(sample - sampleWidth, biome, samples, visited, queue, ref count);
                    if (localY + 1 < sampleHeight) Visit(sample + sampleWidth, biome, samples, visited, queue, ref count);
                }
                // Regions of fewer than four samples are dropped as too small to label.
                if (count < 4) continue;
                var meanX = (float)sumX / count; var meanY = (float)sumY / count;
                // Picks the member with the most same-biome neighbours, breaking ties by distance
                // to the centroid. The label therefore always sits on a sample of the region,
                // preferring interior ones, even where the centroid lies outside a curved region.
                var best = queue[0]; var bestNeighbours = -1; var bestDistance = float.MaxValue;
                for (var i = 0; i < count; i++)
                {
                    var sample = queue[i];
                    var x = sample % sampleWidth;
                    var y = sample / sampleWidth;
                    var neighbours = 0;
                    if (x > 0 && samples[sample - 1] == biome) neighbours++;
                    if (x + 1 < sampleWidth && samples[sample + 1] == biome) neighbours++;
                    if (y > 0 && samples[sample - sampleWidth] == biome) neighbours++;
                    if (y + 1 < sampleHeight && samples[sample + sampleWidth] == biome) neighbours++;
                    var dx = x - meanX; var dy = y - meanY; var distance = dx * dx + dy * dy;
                    if (neighbours > bestNeighbours || (neighbours == bestNeighbours && distance < bestDistance)) { best = sample; bestNeighbours = neighbours; bestDistance = distance; }
                }
                // Converts the sample index back to texture pixels; the sample grid origin is
                // startX and startY.
                result.Add(new BiomeLabel(startX + best % sampleWidth * step, startY + best / sampleWidth * step, biome, count * step * step));
            }
            result.Sort(delegate(BiomeLabel a, BiomeLabel b) { return b.Area.CompareTo(a.Area); });
        }

        /// <summary>
        /// Returns the first cell centre k times step plus step/2 at or after minimum. Positions
        /// are tied to fixed multiples of step, so panning does not shift the grid. Example:
        /// minimum 13 and step 8 give 12, which is too small, so 20; with step 1 the result is
        /// minimum itself.
        /// </summary>
        private static int SampleStart(int minimum, int step)
        {
            var first = minimum / step * step + step / 2;
            return first >= minimum ? first : first + step;
        }

        private static void Visit(int sample, byte biome, byte[] samples, bool[] visited, int[] queue, ref int count)
        {
            if (visited[sample] || samples[sample] != biome) return;
            visited[sample] = true; queue[count++] = sample;
        }
    }

    /// <summary>
    /// Maps texture pixel coordinates to the large map's local rect for the visible UV window.
    /// Example: width 2048, u 0.25, uSize 0.5 and localWidth 800 give _pixelLeft 512 and ScaleX
    /// 0.78125, so pixel 1024 lands at localLeft + 400.
    /// </summary>
    internal readonly struct PixelProjection
    {
        private readonly float _pixelLeft, _pixelBottom, _localLeft, _localBottom;
        internal readonly float ScaleX, ScaleY;
        internal readonly PixelBounds Bounds;

        internal PixelProjection(int width, int height, float u, float v, float uSize, float vSize, float localLeft, float localBottom, float localWidth, float localHeight)
        {
            _pixelLeft = u * width; _pixelBottom = v * height;
            _localLeft = localLeft; _localBottom = localBottom;
            ScaleX = localWidth / (uSize * width); ScaleY = localHeight / (vSize * height);
            // Bounds are clamped to the texture and rounded outward so partly visible pixels are
            // included.
            Bounds = new PixelBounds((int)Math.Floor(Clamp(_pixelLeft, width)), (int)Math.Floor(Clamp(_pixelBottom, height)),
                (int)Math.Ceiling(Clamp((u + uSize) * width, width)), (int)Math.Ceiling(Clamp((v + vSize) * height, height)));
        }
        internal float X(float pixel) { return _localLeft + (pixel - _pixelLeft) * ScaleX; }
        internal float Y(float pixel) { return _localBottom + (pixel - _pixelBottom) * ScaleY; }
        private static float Clamp(float value, int limit) { return Math.Max(0f, Math.Min(limit, value)); }
    }

    [BepInPlugin("cyvania.biomeborders", "Biome Borders by CyvaNia", "1.0.0")]
    public sealed class BiomeBordersPlugin : BaseUnityPlugin
    {
        private ConfigEntry<bool> _showCurrent, _showBorders, _showNames;
        private GameMap _game;
        private MapOverlay _overlay;
        /// <summary>
        /// The last minimap component seen; a different instance triggers a full reset.
        /// </summary>
        private Component _map;
        private Texture2D _source;
        private Task<BiomeAtlas> _building;
        private CancellationTokenSource _buildStop;
        private BiomeAtlas _atlas;
        private string[] _names;
        private RectTransform _mini, _large;
        private PixelProjection _projection;
        /// <summary>
        /// Geometry from the last projection, compared each frame to decide whether to rebuild it.
        /// </summary>
        private Rect _lastUv, _lastRect;
        private int _lastWidth, _lastHeight;
        private bool _mapOpen, _shared, _bordersVisible, _namesVisible, _failedAtlas;
        private string _current = string.Empty;
        /// <summary>
        /// Unscaled times before which the HUD text, fog-driven edges, labels and warnings are not
        /// refreshed.
        /// </summary>
        private float _nextHud, _nextFog, _nextNames, _nextWarning;
        private readonly List<BiomeEdge> _edges = new List<BiomeEdge>();
        private readonly List<BiomeLabel> _labels = new List<BiomeLabel>();

        private void Awake()
        {
            // In batch mode nothing is bound, so _game stays null and LateUpdate returns at once.
            if (Application.isBatchMode) return;
            _showCurrent = Config.Bind("Display", "ShowCurrentBiome", true, "Show the current biome below the minimap.");
            _showBorders = Config.Bind("Display", "ShowBorders", true, "Draw biome boundaries on the explored world map.");
            _showNames = Config.Bind("Display", "ShowBiomeNames", true, "Label the larger visible biome regions.");
            // If either binding throws, the fields it leaves null keep LateUpdate and OnGUI
            // inactive.
            try { _game = new GameMap(); _overlay = new MapOverlay(); Logger.LogInfo("Biome Borders 1.0.0 ready. Client only."); }
            catch (Exception error) { Logger.LogError("Biome Borders could not bind the Valheim map API. " + error); }
        }

        private void LateUpdate()
        {
            if (_game == null || _overlay == null) return;
            try
            {
                var map = _game.Minimap; var player = _game.Player;
                if (_map != map) { ResetAtlas(); _map = map; _nextHud = 0f; }
                if (map == null || player == null) { _mini = null; HideLargeMap(); return; }
                var now = Time.unscaledTime;
                // A null _mini makes OnGUI skip the current-biome text.
                _mini = _showCurrent.Value && _game.IsSmall(map) ? _game.SmallRect(map) : null;
                if (_mini != null && now >= _nextHud) { _nextHud = now + 0.25f; _current = _game.CurrentBiome(player); }
                // At least one display option must be on and the map ready before any large-map
                // work happens.
                if (_game.IsLarge(map) && (_showBorders.Value || _showNames.Value) && _game.Ready(map)) UpdateLargeMap(map, now);
                else HideLargeMap();
            }
            catch (Exception error) { HideLargeMap(); Report(error); }
        }

        private void UpdateLargeMap(Component map, float now)
        {
            var texture = _game.Texture(map);
            // A new texture means a new world image, so the atlas is discarded and rebuilt.
            if (_source != texture) { ResetAtlas(); _source = texture; }
            RectTransform large; Rect uv;
            // After a failed build, _failedAtlas keeps this from retrying until a map or texture
            // change resets it.
            if (texture == null || _failedAtlas || !_game.TryReadLargeView(map, out large, out uv)) { HideLargeMap(); return; }
            var shared = _game.SharedVisible(map);
            var exploration = _game.Exploration(map, shared, texture.width * texture.height);
            if (!exploration.Valid) { HideLargeMap(); return; }
            // While the atlas is still building this returns without drawing and tries again next
            // frame.
            if (!EnsureAtlas(map, texture)) return;
            var rect = large.rect;
            if (rect.width < 1f || rect.height < 1f) { HideLargeMap(); return; }
            // Treats the first frame after hiding, or a different large rect, as a fresh opening
            // that forces every refresh.
            var opened = !_mapOpen || _large != large;
            var geometry = opened || uv != _lastUv || rect != _lastRect || Screen.width != _lastWidth || Screen.height != _lastHeight;
            // Fog is rechecked every 0.6 seconds or when shared visibility toggles, even though
            // exploration data is read every frame.
            var fogChanged = opened || now >= _nextFog || shared != _shared;
            if (geometry)
            {
                _projection = new PixelProjection(_atlas.Width, _atlas.Height, uv.xMin, uv.yMin, uv.width, uv.height,
                    rect.xMin, rect.yMin, rect.width, rect.height);
                _lastUv = uv; _lastRect = rect; _lastWidth = Screen.width; _lastHeight = Screen.height;
            }
            if (fogChanged) { _nextFog = now + 0.6f; _shared = shared; }
            _large = large; _mapOpen = true;
            if (_showBorders.Value)
            {
                if (!_bordersVisible || geometry || fogChanged)
                {
                    _atlas.VisibleEdges(_projection.Bounds, exploration, _edges);
                    _overlay.DrawBorders(large, _projection, _edges); _bordersVisible = true;
                }
            }
            else if (_bordersVisible) { _overlay.HideBorders(); _bordersVisible = false; }
            if (_showNames.Value)
            {
                // Labels ignore geometry changes and refresh at most every 0.3 seconds, so while
                // panning they can trail the borders briefly.
                if (!_namesVisible || fogChanged || now >= _nextNames)
                {
                    _atlas.VisibleLabels(_projection.Bounds, exploration, _labels);
                    _nextNames = now + 0.3f; _namesVisible = true;
                }
            }
            else { _labels.Clear(); _namesVisible = false; }
        }

        /// <summary>
        /// Called once per frame as a small state machine. The first call reads the palette and
        /// pixels and starts the worker, then returns false. Later calls return false until the
        /// task completes, then keep its result and return true.
        /// </summary>
        private bool EnsureAtlas(Component map, Texture2D texture)
        {
            if (_atlas != null) return true;
            try
            {
                if (_building == null)
                {
                    var width = texture.width; var height = texture.height;
                    if (width < 2 || height < 2 || width > 4096 || height > 4096) throw new InvalidOperationException("Unsupported world map texture dimensions.");
                    string[] rawNames;
                    var palette = _game.ReadPalette(map, out rawNames);
                    _names = new string[rawNames.Length];
                    // Index 0 stays null because biome byte 0 means unknown; names are indexed by
                    // biome byte.
                    for (var i = 1; i < rawNames.Length; i++) _names[i] = _game.LocalizedBiome(rawNames[i]);
                    // The pixels and palette are read here on the main thread, so the worker
                    // receives only plain arrays and the cancellation token.
                    var pixels = texture.GetPixels32();
                    _buildStop = new CancellationTokenSource(); var stop = _buildStop.Token;
                    _building = Task.Run(delegate { return CreateAtlas(width, height, pixels, palette, stop); }, stop);
                    return false;
                }
                if (!_building.IsCompleted) return false;
                // GetResult rethrows any failure or cancellation from the worker, which lands in
                // the catch below.
                _atlas = _building.GetAwaiter().GetResult(); StopBuilding();
                if (_atlas.KnownPixels == 0) throw new InvalidOperationException("The map texture does not contain the known biome palette.");
                return true;
            }
            catch (Exception error) { StopBuilding(); _atlas = null; _failedAtlas = true; Report(error); return false; }
        }

        /// <summary>
        /// Runs on the worker thread. A colour missing from the palette leaves TryGetValue's
        /// default of 0, so that pixel is unknown. Alpha is not part of the key.
        /// </summary>
        private static BiomeAtlas CreateAtlas(int width, int height, Color32[] pixels, Dictionary<int, byte> palette, CancellationToken stop)
        {
            var biomes = new byte[pixels.Length];
            for (var y = 0; y < height; y++)
            {
                stop.ThrowIfCancellationRequested();
                for (var x = 0; x < width; x++)
                {
                    var i = y * width + x;
                    var color = pixels[i]; byte biome;
                    palette.TryGetValue(GameMap.ColorKey(color.r, color.g, color.b), out biome);
                    biomes[i] = biome;
                }
            }
            return new BiomeAtlas(width, height, biomes, stop);
        }

        private void OnGUI()
        {
            // Drawing only on Repaint avoids repeating it for layout and input events.
            if (_overlay == null || Event.current.type != EventType.Repaint) return;
            // GUI.color and GUI.depth are global, so they are saved here and restored in finally
            // even if drawing throws.
            var color = GUI.color; var depth = GUI.depth;
            try
            {
                GUI.color = Color.white; GUI.depth = -90;
                if (_mini != null && _mini.gameObject.activeInHierarchy) _overlay.DrawCurrentBiome(_mini, _current);
                if (_mapOpen && _large != null && _large.gameObject.activeInHierarchy && _namesVisible) _overlay.DrawNames(_large, _projection, _labels, _names);
            }
            catch (Exception error) { Report(error); }
            finally { GUI.color = color; GUI.depth = depth; }
        }

        /// <summary>
        /// Clearing the visibility flags makes the next open count as fresh, so edges and labels
        /// are recomputed.
        /// </summary>
        private void HideLargeMap() { if (_overlay != null) _overlay.HideBorders(); _mapOpen = false; _large = null; _bordersVisible = false; _namesVisible = false; }
        private void StopBuilding() { if (_buildStop != null) { _buildStop.Cancel(); _buildStop.Dispose(); } _buildStop = null; _building = null; }
        /// <summary>
        /// Clears every piece of state derived from the map or texture, including the cancelled
        /// build, so the next large-map frame starts a new atlas.
        /// </summary>
        private void ResetAtlas() { HideLargeMap(); StopBuilding(); if (_overlay != null) _overlay.ClearMap(); _atlas = null; _source = null; _names = null; _failedAtlas = false; _labels.Clear(); _edges.Clear(); }

        /// <summary>
        /// Logs at most one warning every 15 seconds; errors in between are dropped.
        /// </summary>
        private void Report(Exception error)
        {
            if (Time.unscaledTime < _nextWarning) return;
            _nextWarning = Time.unscaledTime + 15f; Logger.LogWarning("Biome Borders: " + error);
        }

        /// <summary>
        /// Cancels any running build before disposing the overlay.
        /// </summary>
        private void OnDestroy() { StopBuilding(); if (_overlay != null) _overlay.Dispose(); }
    }
}
