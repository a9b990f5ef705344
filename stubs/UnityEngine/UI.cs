// Stand-in for the Unity engine's UI, touch events, immediate-mode GUI and scenes. Nothing is drawn;
// the host plays the touch screen by calling the handlers, and builds each level in code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public virtual void Select() => OnSelect(new BaseEventData());
        public virtual void OnSelect(BaseEventData eventData) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Host.scenes[Host.activeScene], buildIndex = Host.activeScene };
        // At the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Host.LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Host.LoadScene(System.Array.IndexOf(Host.scenes, sceneName));
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
    }

    public class GUIStyle { }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle(), horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle();
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }

        // While the pointer is pressed inside the rect it returns the value under it (GUI y runs
        // down from the top of the screen), else the value given.
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            var pointer = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (!Input.GetMouseButton(0) || !position.Contains(pointer)) return value;
            return Mathf.Lerp(leftValue, rightValue, (pointer.x - position.x) / position.width);
        }
    }
}
