// Stand-in for the Unity engine: the uGUI components (values only, nothing drawn).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
        MiddleCenter,
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public float lineSpacing = 1f;
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        /// <summary>
        /// Null when no texture is set, whereas Unity falls back to a white texture.
        /// </summary>
        public Texture mainTexture => texture;
    }

    public class Button : MonoBehaviour
    {
    }

    public class InputField : MonoBehaviour
    {
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }
}
