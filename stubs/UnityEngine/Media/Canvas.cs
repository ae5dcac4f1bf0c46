// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransform (Unity engine): UI containers with their settings; no layout.
namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
    }

    public class RectTransform : Transform { }
}
