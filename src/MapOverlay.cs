using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyvaNia.BiomeBorders
{
    /// <summary>
    /// Draws on top of the game's map: borders as a UI graphic under the large map image, and text with IMGUI in
    /// OnGUI. The constructor runs in Awake, so the style, which needs GUI.skin, is made on first use.
    /// </summary>
    internal sealed class MapOverlay : IDisposable
    {
        private const float RowHeight = 24f;
        private readonly Vector3[] _corners = new Vector3[4];
        private readonly List<Rect> _drawn = new List<Rect>();
        private GUIStyle _style;
        private BorderGraphic _borders;

        /// <summary>
        /// The border object is stretched over large with large's pivot, so its local coordinates are large's and
        /// the projection's points need no conversion.
        /// </summary>
        internal void DrawBorders(RectTransform large, PixelProjection projection, List<BiomeEdge> edges)
        {
            if (_borders == null)
            {
                _borders = new GameObject("BiomeBorders", typeof(RectTransform)).AddComponent<BorderGraphic>();
                _borders.raycastTarget = false; _borders.color = new Color(0.1f, 0.08f, 0.05f, 0.75f);
            }
            var rect = _borders.rectTransform;
            if (rect.parent != large)
            {
                rect.SetParent(large, false);
                rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero; rect.pivot = large.pivot;
            }
            _borders.Projection = projection; _borders.Edges = edges;
            _borders.gameObject.SetActive(true);
            _borders.SetVerticesDirty();
        }

        internal void HideBorders() { if (_borders != null) _borders.gameObject.SetActive(false); }

        internal void ClearMap()
        {
            if (_borders != null) UnityEngine.Object.Destroy(_borders.gameObject);
            _borders = null;
        }

        public void Dispose() { ClearMap(); }

        internal void DrawCurrentBiome(RectTransform mini, string current)
        {
            if (string.IsNullOrEmpty(current)) return;
            var map = ScreenRect(mini);
            GUI.Label(new Rect(map.x, map.yMax, map.width, RowHeight), current, Style());
        }

        /// <summary>
        /// Labels come largest first, so where two names would overlap the larger region keeps its name.
        /// </summary>
        internal void DrawNames(RectTransform large, PixelProjection projection, List<BiomeLabel> labels, string[] names)
        {
            var map = ScreenRect(large);
            _drawn.Clear();
            foreach (var label in labels)
            {
                var name = names[label.Biome];
                if (string.IsNullOrEmpty(name)) continue;
                var point = large.TransformPoint(new Vector3(projection.X(label.X + 0.5f), projection.Y(label.Y + 0.5f)));
                var centre = new Vector2(point.x, Screen.height - point.y);
                if (!map.Contains(centre)) continue;
                var size = Style().CalcSize(new GUIContent(name));
                var box = new Rect(centre.x - size.x / 2f, centre.y - size.y / 2f, size.x, size.y);
                if (_drawn.Exists(delegate(Rect other) { return other.Overlaps(box); })) continue;
                _drawn.Add(box);
                GUI.Label(box, name, Style());
            }
        }

        private GUIStyle Style() { return _style ?? (_style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter }); }

        /// <summary>
        /// The map canvas is a screen-space overlay, so world corners are screen pixels with y up, while IMGUI's y
        /// runs down. On a 1080 pixel screen corners (10, 980) and (210, 1060) give the GUI rect (10, 20, 200, 80).
        /// </summary>
        private Rect ScreenRect(RectTransform transform)
        {
            transform.GetWorldCorners(_corners);
            return new Rect(_corners[0].x, Screen.height - _corners[2].y, _corners[2].x - _corners[0].x, _corners[2].y - _corners[0].y);
        }
    }

    /// <summary>
    /// One thin quad per edge, in the large map's local coordinates. A vertical edge (x, y) runs from (X(x), Y(y))
    /// to (X(x), Y(y + 1)) and is widened along x by HalfWidth on each side; a horizontal one runs to
    /// (X(x + 1), Y(y)) and is widened along y. The width stays the same at every zoom.
    /// </summary>
    internal sealed class BorderGraphic : MaskableGraphic
    {
        private const float HalfWidth = 1f;
        internal PixelProjection Projection;
        internal List<BiomeEdge> Edges;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (var edge in Edges)
            {
                var x = Projection.X(edge.X); var y = Projection.Y(edge.Y);
                var endX = edge.Vertical ? x : Projection.X(edge.X + 1);
                var endY = edge.Vertical ? Projection.Y(edge.Y + 1) : y;
                var dx = edge.Vertical ? HalfWidth : 0f; var dy = edge.Vertical ? 0f : HalfWidth;
                var first = vh.currentVertCount;
                vh.AddVert(new Vector3(x - dx, y - dy), color, Vector2.zero);
                vh.AddVert(new Vector3(x + dx, y + dy), color, Vector2.zero);
                vh.AddVert(new Vector3(endX + dx, endY + dy), color, Vector2.zero);
                vh.AddVert(new Vector3(endX - dx, endY - dy), color, Vector2.zero);
                vh.AddTriangle(first, first + 1, first + 2); vh.AddTriangle(first + 2, first + 3, first);
            }
        }
    }
}
