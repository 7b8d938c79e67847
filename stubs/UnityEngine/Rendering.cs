// Stand-in for Unity's renderers, materials, meshes and textures. Nothing is drawn: they keep their state.
// Renderer.material instances the shared material on first use, as Unity does; Renderer.bounds is
// the world box of the mesh's bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [SerializeField] Material[] m_materials = new Material[0];
        bool m_instanced;
        Dictionary<string, object> m_block = new Dictionary<string, object>();

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { m_materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
        }

        public Material material { get { return materials.Length > 0 ? m_materials[0] : null; } }

        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    for (int i = 0; i < m_materials.Length; i++)
                    {
                        if (m_materials[i] != null)
                        {
                            m_materials[i] = new Material(m_materials[i]);
                            m_materials[i].name += " (Instance)";
                        }
                    }
                    m_instanced = true;
                }
                return (Material[])m_materials.Clone();
            }
            set
            {
                m_materials = (Material[])value.Clone();
                m_instanced = true;
            }
        }

        internal virtual Mesh mesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    world.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return world;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_values = new Dictionary<string, object>(m_block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_block = new Dictionary<string, object>(properties.m_values);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        internal override Mesh mesh { get { return sharedMesh; } }
    }

    /// <summary>
    /// With no MeshFilter, its bounds are a zero-size box at the transform's position, unlike
    /// Unity, which bounds the particles.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public float lengthScale { get; set; } = 2f;
    }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];

        // Setting the vertices recalculates the bounds.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = (Vector3[])value.Clone();
                var b = new Bounds(m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero, Vector3.zero);
                foreach (Vector3 v in m_vertices)
                {
                    b.Encapsulate(v);
                }
                bounds = b;
            }
        }

        public Bounds bounds { get; set; }

        /// <summary>
        /// Setting triangles neither checks the indices against the vertices nor recalculates the
        /// bounds, though Unity does both.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
    }

    public class Texture : Object
    {
    }

    // Nothing is drawn, so the size is not kept.
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a new Shader here, never null, and each call makes a distinct object;
            // Unity returns null for a shader it cannot find.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            name = shader.name;
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            m_values = new Dictionary<string, object>(source.m_values);
        }

        public int renderQueue { get; set; } = 2000;

        public Color GetColor(string name)
        {
            return Get<Color>(name);
        }

        public void SetColor(string name, Color value)
        {
            m_values[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            return Get<Vector4>(name);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_values[name] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(name);
        }

        public void SetFloat(string name, float value)
        {
            m_values[name] = value;
        }

        T Get<T>(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? (T)value : default(T);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void SetColor(string name, Color value)
        {
            m_values[name] = value;
        }
    }
}
