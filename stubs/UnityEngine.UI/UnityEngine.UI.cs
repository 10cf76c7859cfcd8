// Stand-in for Unity's UI module (UnityEngine.UI.dll): the graphics that the plug-in reads and draws with.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; }
    }
}
