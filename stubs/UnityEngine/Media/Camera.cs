// Stand-in for UnityEngine.Camera and Light (Unity engine): settings only, nothing renders.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float _fieldOfView = 60f;

        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = Mathf.Clamp(value, 0.00001f, 179f); }

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }
    }

    public class Light : Behaviour { }
}
