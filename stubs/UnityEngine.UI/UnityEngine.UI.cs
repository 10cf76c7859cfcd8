// Stand-in for Unity's UI module (UnityEngine.UI.dll): the graphics that the plug-in reads and draws with.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>
        /// The mesh of the last rebuild, for the host to read: nothing renders it here.
        /// </summary>
        public VertexHelper mesh { get; private set; }

        /// <summary>
        /// The engine rebuilds at the next canvas update; here the mesh is rebuilt at once.
        /// </summary>
        public void SetVerticesDirty()
        {
            var vertices = new VertexHelper();
            OnPopulateMesh(vertices);
            mesh = vertices;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; }
    }

    /// <summary>
    /// Counts the vertices a graphic adds, which is all a host reads here: four make one quad.
    /// </summary>
    public sealed class VertexHelper
    {
        public int currentVertCount { get; private set; }
        public void Clear() { currentVertCount = 0; }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { currentVertCount++; }
        public void AddTriangle(int idx0, int idx1, int idx2) { }
    }
}
