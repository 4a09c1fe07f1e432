// Stand-in for Unity's renderers, MeshFilter, TextMesh, Light and RenderSettings: they hold their state and give world bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] int m_SortingOrder;
		HashSet<Material> m_instances = new HashSet<Material>();
		MaterialPropertyBlock m_propertyBlock;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		/// <summary>The renderer's own copy of the shared material, made on first access as Unity does.</summary>
		public Material material
		{
			get { return Instance(0); }
			set
			{
				sharedMaterial = value;
				m_instances.Add(value);
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
				{
					Instance(i);
				}
				return (Material[])m_Materials.Clone();
			}
			set
			{
				m_Materials = (Material[])value.Clone();
				m_instances.UnionWith(m_Materials);
			}
		}

		Material Instance(int index)
		{
			if (index >= m_Materials.Length || m_Materials[index] == null)
			{
				return null;
			}
			if (!m_instances.Contains(m_Materials[index]))
			{
				Material copy = new Material(m_Materials[index]);
				copy.name = m_Materials[index].name + " (Instance)";
				m_Materials[index] = copy;
				m_instances.Add(copy);
			}
			return m_Materials[index];
		}

		/// <summary>
		/// The block is only stored and nothing reads it, unlike Unity, which applies it when
		/// drawing this renderer.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_propertyBlock = properties; }

		/// <summary>The world-space box around the local bounds under the transform.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 min = Vector3.one * float.MaxValue;
				Vector3 max = Vector3.one * float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					Vector3 world = transform.TransformPoint(corner);
					min = Vector3.Min(min, world);
					max = Vector3.Max(max, world);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		/// <summary>
		/// Renderers without their own override, such as TrailRenderer here, get a zero-size box at
		/// the transform's position, unlike Unity, where a trail's bounds cover the trail it draws.
		/// </summary>
		protected virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer
	{
		protected override Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds;
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }

		protected override Bounds LocalBounds { get { return m_Sprite != null ? m_Sprite.bounds : base.LocalBounds; } }
	}

	public sealed class TrailRenderer : Renderer
	{
		[SerializeField] float m_Time = 5f;

		public float time { get { return m_Time; } set { m_Time = value; } }
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>The filter's mesh; an empty one is made when there is none.</summary>
		public Mesh mesh
		{
			// The shared mesh itself is returned, so edits reach every user of it, unlike Unity,
			// which hands out a copy made on first access.
			get { return m_Mesh != null ? m_Mesh : (m_Mesh = new Mesh()); }
			set { m_Mesh = value; }
		}
	}

	public sealed class TextMesh : Component
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] float m_CharacterSize = 1f;

		public string text { get { return m_Text; } set { m_Text = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }
	}

	public sealed class Light : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] float m_Intensity = 1f;
		[SerializeField] LightType m_Type = LightType.Point;
		[SerializeField] LightShadows m_Shadows = LightShadows.None;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
		public LightType type { get { return m_Type; } set { m_Type = value; } }
		public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
	}

	public static class RenderSettings
	{
		static RenderSettings()
		{
			Engine.OnReset += Defaults;
			Defaults();
		}

		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }

		static void Defaults()
		{
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogDensity = 0.01f;
			fogStartDistance = 0f;
			fogEndDistance = 300f;
		}
	}
}
