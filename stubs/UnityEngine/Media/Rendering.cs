// Stand-in for UnityEngine rendering types (Unity engine): Shader ids and globals (kept, as material values are), Material and MaterialPropertyBlock as property bags, Renderer, textures, sprites; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        // Global shader values, kept for the host side to read (StandIn.Media.GlobalVector) until Engine.Reset.
        internal static readonly PropertyBag Globals = new PropertyBag();

        static Shader() => StandIn.Engine.Resetting += Globals.Values.Clear;

        public static int PropertyToID(string name) => Animator.StringToHash(name);
        public static void SetGlobalVector(string name, Vector4 value) => Globals.Set(PropertyToID(name), value);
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

        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            Props.CopyFrom(source.Props);
        }

        public Shader shader { get; set; }

        public void SetColor(string name, Color value) => Props.Set(Shader.PropertyToID(name), value);
        public Color GetColor(string name) => Props.Get<Color>(Shader.PropertyToID(name));
        public void SetFloat(int id, float value) => Props.Set(id, value);
        public void SetTexture(string name, Texture value) => Props.Set(Shader.PropertyToID(name), value);
        public Texture GetTexture(string name) => Props.Get<Texture>(Shader.PropertyToID(name));
    }

    public class MaterialPropertyBlock
    {
        internal readonly PropertyBag Props = new PropertyBag();

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => Props.Set(id, value);
        public void SetVector(int id, Vector4 value) => Props.Set(id, value);
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[0];
        readonly PropertyBag _block = new PropertyBag();
        bool _instanced;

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
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])_materials.Clone(); }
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
            // The flag is never cleared, so after a new shared material is assigned, reading
            // material returns that shared material itself; Unity copies again any material that
            // is not yet this renderer's own instance.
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
        /// <summary>
        /// The size is ignored and the texture has no width or height; Unity allocates a texture of
        /// that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }
}
