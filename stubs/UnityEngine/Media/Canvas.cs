// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransform (Unity engine): UI containers with their settings; no layout.
namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
