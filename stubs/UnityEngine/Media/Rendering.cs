// Stand-in for UnityEngine rendering types (Unity engine): Shader ids and globals, Material and MaterialPropertyBlock as property bags, Renderer, textures, sprites; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly PropertyBag Globals = new PropertyBag();

        public static int PropertyToID(string name) => Animator.StringToHash(name);
        public static void SetGlobalVector(string name, Vector4 value) => Globals.Set(PropertyToID(name), value);
        public static Vector4 GetGlobalVector(string name) => Globals.Get<Vector4>(PropertyToID(name));
    }

    // Values by property id, shared by Material and MaterialPropertyBlock.
    internal class PropertyBag
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        internal void Set(int id, object value) => Values[id] = value;
        internal T Get<T>(int id) => Values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal void CopyFrom(PropertyBag other)
        {
            Values.Clear();
            foreach (var kv in other.Values) Values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        internal readonly PropertyBag Props = new PropertyBag();
        static readonly int ColorId = Shader.PropertyToID("_Color");

        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            Props.CopyFrom(source.Props);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => Props.Set(id, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => Props.Get<Color>(id);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => Props.Set(id, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Props.Get<float>(id);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => Props.Set(id, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Props.Get<Texture>(id);
    }

    public class MaterialPropertyBlock
    {
        internal readonly PropertyBag Props = new PropertyBag();

        public bool isEmpty => Props.Values.Count == 0;
        public void Clear() => Props.Values.Clear();
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => Props.Set(id, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Props.Get<float>(id);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => Props.Set(id, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => Props.Get<Vector4>(id);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => Props.Set(id, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => Props.Get<Color>(id);
    }

    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        readonly PropertyBag _block = new PropertyBag();
        bool _instanced;

        public bool enabled { get => _enabled; set => _enabled = value; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }

        // Like Unity, reading material(s) gives this renderer its own copies of the shared materials, once.
        public Material material
        {
            get
            {
                if (_materials.Length == 0) _materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
                Instance();
                return _materials[0];
            }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])_materials.Clone(); }
            set { _materials = (Material[])value.Clone(); _instanced = true; }
        }

        // An object's mesh is taken as a unit cube at its transform.
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties.Props);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.Props.CopyFrom(_block);

        void Instance()
        {
            if (_instanced) return;
            _instanced = true;
            for (int i = 0; i < _materials.Length; i++)
                if (_materials[i] != null)
                    _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }
}
