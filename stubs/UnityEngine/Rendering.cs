/*
 * Stand-in for the rendering types of the Unity 4 engine (UnityEngine): Renderer, MeshRenderer,
 * Material, Shader, Texture, Texture2D, Font, Mesh, MeshFilter, Light,
 * RenderSettings and QualitySettings. Nothing is drawn: they hold their values. Renderer.bounds
 * is the world box of the mesh (or of a unit cube) through the transform.
 */
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool _enabled = true;
		Material[] _materials = new Material[0];

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public Material material
		{
			// Returns the stored material itself, unlike Unity, whose renderer.material gives a
			// per-renderer copy on first use; materials likewise shares one array with
			// sharedMaterials.
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { SetFirst(value); }
		}

		public Material[] materials
		{
			get { return _materials; }
			set { _materials = value ?? new Material[0]; }
		}

		public Material[] sharedMaterials
		{
			get { return _materials; }
			set { _materials = value ?? new Material[0]; }
		}

		void SetFirst(Material value)
		{
			if(_materials.Length == 0)
				_materials = new Material[1];
			_materials[0] = value;
		}

		public bool isVisible
		{
			// Unlike Unity, where this means seen by some camera, it is true whenever the renderer
			// is enabled and its object active.
			get { return _enabled && gameObject.activeInHierarchy; }
		}

		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		/// <summary>The world box around the mesh's (or a unit cube's) corners.</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Vector3 min = local.min, max = local.max;
				Transform t = transform;
				Bounds result = new Bounds(t.TransformPoint(min), Vector3.zero);
				for(int i = 0; i < 8; ++i)
					result.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
				return result;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with that name, unlike Unity, which gives null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}

		/// <summary>
		/// This and DisableKeyword do nothing, unlike Unity, where they switch a global shader
		/// keyword.
		/// </summary>
		public static void EnableKeyword(string keyword)
		{
		}

		public static void DisableKeyword(string keyword)
		{
		}
	}

	public class Material : Object
	{
		Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		Dictionary<string, float> _floats = new Dictionary<string, float>();
		Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			_colors = new Dictionary<string, Color>(source._colors);
			_floats = new Dictionary<string, float>(source._floats);
			_textures = new Dictionary<string, Texture>(source._textures);
			_vectors = new Dictionary<string, Vector4>(source._vectors);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color color)
		{
			_colors[propertyName] = color;
		}

		public Color GetColor(string propertyName)
		{
			Color color;
			return _colors.TryGetValue(propertyName, out color) ? color : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value)
		{
			_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return _floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			_textures[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture texture;
			return _textures.TryGetValue(propertyName, out texture) ? texture : null;
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
			_vectors[propertyName] = vector;
		}
	}

	public class Texture : Object
	{
		int _width;
		int _height;

		public virtual int width
		{
			get { return _width; }
			set { _width = value; }
		}

		public virtual int height
		{
			get { return _height; }
			set { _height = value; }
		}
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Font : Object
	{
	}

	public sealed class Mesh : Object
	{
		#region Fields
		Vector3[] _vertices = new Vector3[0];
		List<int[]> _indices = new List<int[]> { new int[0] };
		List<MeshTopology> _topologies = new List<MeshTopology> { MeshTopology.Triangles };
		#endregion

		public Vector3[] vertices
		{
			get { return _vertices; }
			set { _vertices = value ?? new Vector3[0]; }
		}

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public Color[] colors { get; set; } = new Color[0];

		/// <summary>The triangles of every submesh together.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for(int i = 0; i < _indices.Count; ++i)
				{
					if(_topologies[i] == MeshTopology.Triangles)
						all.AddRange(_indices[i]);
				}
				return all.ToArray();
			}
			set
			{
				_indices = new List<int[]> { value ?? new int[0] };
				_topologies = new List<MeshTopology> { MeshTopology.Triangles };
			}
		}

		public int subMeshCount
		{
			get { return _indices.Count; }
			set
			{
				while(_indices.Count < value)
				{
					_indices.Add(new int[0]);
					_topologies.Add(MeshTopology.Triangles);
				}
				if(value >= 1 && _indices.Count > value)
				{
					_indices.RemoveRange(value, _indices.Count - value);
					_topologies.RemoveRange(value, _topologies.Count - value);
				}
			}
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])_indices[submesh].Clone();
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			_indices[submesh] = indices ?? new int[0];
			_topologies[submesh] = topology;
		}

		public MeshTopology GetTopology(int submesh)
		{
			return _topologies[submesh];
		}

		/// <summary>The box around the vertices.</summary>
		public Bounds bounds
		{
			get
			{
				if(_vertices.Length == 0)
					return new Bounds(Vector3.zero, Vector3.zero);
				Bounds box = new Bounds(_vertices[0], Vector3.zero);
				foreach(Vector3 vertex in _vertices)
					box.Encapsulate(vertex);
				return box;
			}
		}

		public void RecalculateNormals()
		{
			// Fills zero vectors, unlike Unity, which computes normals from the triangles.
			normals = new Vector3[_vertices.Length];
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh _mesh;

		/// <summary>
		/// Gives the shared mesh itself, unlike Unity, whose MeshFilter.mesh makes a copy on first
		/// use.
		/// </summary>
		public Mesh mesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}

		public Mesh sharedMesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;

		public float range { get; set; } = 10f;
	}

	public sealed class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

		public static bool fog { get; set; }

		public static Color fogColor { get; set; } = Color.gray;
	}

	public sealed class QualitySettings
	{
		public static int masterTextureLimit { get; set; }
	}
}
