// Stand-in for Unity's art assets (Sprite, Texture2D, Material, MaterialPropertyBlock, Shader, Mesh): they hold their data and sizes; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		/// <summary>
		/// The format and mipmap arguments are ignored in this stub; Unity allocates the texture in
		/// that format, with a mip chain when mipmap is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width;
			m_height = height;
		}

		/// <summary>Takes the image size from PNG or JPEG data; false (size kept) when the data is neither.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only the header's width and height are read here; Unity also decodes the pixels into
			// the texture.
			if (data == null)
			{
				return false;
			}
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				m_width = BigEndian(data, 16, 4);
				m_height = BigEndian(data, 20, 4);
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					int marker = data[i + 1];
					bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (frame)
					{
						m_height = BigEndian(data, i + 5, 2);
						m_width = BigEndian(data, i + 7, 2);
						return true;
					}
					i += 2 + BigEndian(data, i + 2, 2);
				}
			}
			return false;
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public float pixelsPerUnit { get; private set; }
		/// <summary>The pivot in pixels from the rect's bottom-left corner, as Unity gives it.</summary>
		public Vector2 pivot { get; private set; }

		/// <summary>Local bounds: the rect in units (pixels / pixelsPerUnit) around the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		/// <summary>pivot is normalized (0..1 over the rect).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
		{
			// The extrude and meshType arguments are ignored in this stub and no mesh is built;
			// Unity uses them to generate the sprite's mesh.
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pixelsPerUnit = pixelsPerUnit;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			return sprite;
		}
	}

	public sealed class Shader : Object
	{
		static Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		Shader() { }

		/// <summary>Every shader name is known: the first call for a name makes it.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			// Unity's Shader.Find returns null for a shader it does not have; this stub makes and
			// caches a shader for any name.
			if (!s_shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_shaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				int id;
				if (!s_ids.TryGetValue(name, out id))
				{
					id = s_ids.Count + 1;
					s_ids[name] = id;
				}
				return id;
			}
		}
	}

	/// <summary>Shader properties by id; colors and vectors read back as either, textures keep offset and scale in "name_ST".</summary>
	public class Material : Object
	{
		Dictionary<int, object> m_props = new Dictionary<int, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			// Every material gets _Color here, whatever its shader; in Unity a material's
			// properties come from its shader.
			SetColor("_Color", Color.white);
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_props = new Dictionary<int, object>(source.m_props);
		}

		protected override Object CloneObject() { return new Material(this); }

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>
		/// True only for properties that have been set, plus the _Color the constructor sets;
		/// Unity's HasProperty also answers true for a property the shader declares but nobody has
		/// set.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_props.ContainsKey(Shader.PropertyToID(propertyName)); }

		public void SetColor(string propertyName, Color color) { m_props[Shader.PropertyToID(propertyName)] = color; }
		public void SetColor(int nameID, Color color) { m_props[nameID] = color; }
		public Color GetColor(string propertyName) { return GetColor(Shader.PropertyToID(propertyName)); }
		public Color GetColor(int nameID) { return (Color)GetVector(nameID); }

		public void SetVector(string propertyName, Vector4 vector) { m_props[Shader.PropertyToID(propertyName)] = vector; }
		public void SetVector(int nameID, Vector4 vector) { m_props[nameID] = vector; }
		public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }

		public Vector4 GetVector(int nameID)
		{
			object value;
			m_props.TryGetValue(nameID, out value);
			if (value is Color)
			{
				return (Vector4)(Color)value;
			}
			return value is Vector4 ? (Vector4)value : Vector4.zero;
		}

		public void SetFloat(string propertyName, float value) { m_props[Shader.PropertyToID(propertyName)] = value; }
		public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
		public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }

		public float GetFloat(int nameID)
		{
			object value;
			return m_props.TryGetValue(nameID, out value) && value is float ? (float)value : 0f;
		}

		public void SetTexture(string propertyName, Texture texture) { m_props[Shader.PropertyToID(propertyName)] = texture; }
		public void SetTexture(int nameID, Texture texture) { m_props[nameID] = texture; }
		public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }

		public Texture GetTexture(int nameID)
		{
			object value;
			m_props.TryGetValue(nameID, out value);
			return value as Texture;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector4 st = GetST(propertyName);
			return new Vector2(st.z, st.w);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			Vector4 st = GetST(propertyName);
			m_props[Shader.PropertyToID(propertyName + "_ST")] = new Vector4(st.x, st.y, offset.x, offset.y);
		}

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector4 st = GetST(propertyName);
			return new Vector2(st.x, st.y);
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			Vector4 st = GetST(propertyName);
			m_props[Shader.PropertyToID(propertyName + "_ST")] = new Vector4(scale.x, scale.y, st.z, st.w);
		}

		Vector4 GetST(string propertyName)
		{
			object value;
			return m_props.TryGetValue(Shader.PropertyToID(propertyName + "_ST"), out value) ? (Vector4)value : new Vector4(1, 1, 0, 0);
		}
	}

	public sealed class MaterialPropertyBlock
	{
		Dictionary<int, object> m_props = new Dictionary<int, object>();

		public void Clear() { m_props.Clear(); }

		public void AddColor(int nameID, Color value) { m_props[nameID] = value; }
		public void AddColor(string name, Color value) { AddColor(Shader.PropertyToID(name), value); }
		public void AddFloat(int nameID, float value) { m_props[nameID] = value; }
		public void AddFloat(string name, float value) { AddFloat(Shader.PropertyToID(name), value); }
		public void AddVector(int nameID, Vector4 value) { m_props[nameID] = value; }
		public void AddVector(string name, Vector4 value) { AddVector(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_props[nameID] = value; }
		public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
		public void SetVector(int nameID, Vector4 value) { m_props[nameID] = value; }
		public void SetTexture(int nameID, Texture value) { m_props[nameID] = value; }
	}

	/// <summary>Getters return copies, as Unity's do.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[] m_indices = new int[0];

		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])m_uv2.Clone(); } set { m_uv2 = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])value.Clone(); } }
		/// <summary>
		/// Assigning triangles recalculates the bounds in Unity; this stub leaves bounds unchanged
		/// until RecalculateBounds is called.
		/// </summary>
		public int[] triangles { get { return (int[])m_indices.Clone(); } set { SetTriangles(value, 0); } }
		public MeshTopology topology { get; private set; }
		public Bounds bounds { get; set; }

		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// The submesh argument is ignored, so one index list serves every submesh; Unity keeps
			// a separate list for each submesh.
			m_indices = (int[])indices.Clone();
			this.topology = topology;
		}

		public void MarkDynamic() { }

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
