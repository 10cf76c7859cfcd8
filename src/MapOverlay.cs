using System;
using System.Collections.Generic;
using UnityEngine;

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
        private GUIStyle _style;

        internal void DrawBorders(RectTransform large, PixelProjection projection, List<BiomeEdge> edges)
        {
        }

        internal void HideBorders()
        {
        }

        internal void ClearMap()
        {
        }

        public void Dispose()
        {
        }

        internal void DrawCurrentBiome(RectTransform mini, string current)
        {
            if (string.IsNullOrEmpty(current)) return;
            var map = ScreenRect(mini);
            GUI.Label(new Rect(map.x, map.yMax, map.width, RowHeight), current, Style());
        }

        internal void DrawNames(RectTransform large, PixelProjection projection, List<BiomeLabel> labels, string[] names)
        {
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
}
