// Stand-in for Unity's physics (Physics, Physics2D, colliders, Rigidbody2D, joints, LayerMask): ray casts against the scene's colliders and trigger enter/exit; no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public struct Ray
	{
		Vector3 m_direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			m_direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return origin + m_direction * distance; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
	}

	/// <summary>The project's layers: Unity's built-in ones and those the game names.</summary>
	public struct LayerMask
	{
		static readonly string[] s_names = new string[32];

		static LayerMask()
		{
			s_names[0] = "Default";
			s_names[1] = "TransparentFX";
			s_names[2] = "Ignore Raycast";
			s_names[4] = "Water";
			s_names[5] = "UI";
			s_names[8] = "HUD";
			for (int i = 0; i < 5; i++)
			{
				s_names[9 + i] = "Chain" + i;
			}
			s_names[15] = "MapLevels";
		}

		public static int NameToLayer(string layerName) { return layerName == null ? -1 : System.Array.IndexOf(s_names, layerName); }

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	public abstract class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		protected Collider() { Physics.Watch(); }

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public abstract Bounds bounds { get; }

		/// <summary>Distance along the (normalized) ray to the surface, or -1; a ray starting inside misses, as in Unity.</summary>
		internal abstract float Cast(Ray ray);

		/// <summary>The world box around a local box under the transform.</summary>
		protected Bounds WorldBounds(Vector3 center, Vector3 size)
		{
			Vector3 min = Vector3.one * float.MaxValue;
			Vector3 max = Vector3.one * float.MinValue;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
				Vector3 world = transform.TransformPoint(corner);
				min = Vector3.Min(min, world);
				max = Vector3.Max(max, world);
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public override Bounds bounds { get { return WorldBounds(m_Center, m_Size); } }

		/// <summary>Slab test in the box's local space; a unit step of the world ray maps to a local step, so t stays a world distance.</summary>
		internal override float Cast(Ray ray)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float near = float.MinValue;
			float far = float.MaxValue;
			for (int axis = 0; axis < 3; axis++)
			{
				float min = m_Center[axis] - m_Size[axis] * 0.5f;
				float max = m_Center[axis] + m_Size[axis] * 0.5f;
				if (Mathf.Abs(d[axis]) < 1e-8f)
				{
					if (o[axis] < min || o[axis] > max)
					{
						return -1f;
					}
					continue;
				}
				float t1 = (min - o[axis]) / d[axis];
				float t2 = (max - o[axis]) / d[axis];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			return near <= far && near >= 0f ? near : -1f;
		}
	}

	public abstract class Collider2D : Behaviour
	{
		[SerializeField] bool m_IsTrigger;
		[SerializeField] Vector2 m_Offset;

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

		internal abstract bool OverlapPoint(Vector2 point);
		/// <summary>Distance along the (normalized) direction to the shape, 0 when the origin is inside, or -1.</summary>
		internal abstract float Cast(Vector2 origin, Vector2 direction);
	}

	/// <summary>The box under its transform, as the quad of its corners in the xy plane.</summary>
	public class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		Vector2[] Corners()
		{
			Vector2 h = m_Size * 0.5f;
			return new Vector2[]
			{
				transform.TransformPoint(offset + new Vector2(-h.x, -h.y)), transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
				transform.TransformPoint(offset + new Vector2(h.x, h.y)), transform.TransformPoint(offset + new Vector2(-h.x, h.y)),
			};
		}

		internal override bool OverlapPoint(Vector2 point)
		{
			Vector2[] c = Corners();
			int sign = 0;
			for (int i = 0; i < 4; i++)
			{
				Vector2 a = c[i];
				Vector2 b = c[(i + 1) % 4];
				float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
				int s = cross > 0f ? 1 : (cross < 0f ? -1 : 0);
				if (s != 0 && sign != 0 && s != sign)
				{
					return false;
				}
				sign = s != 0 ? s : sign;
			}
			return true;
		}

		internal override float Cast(Vector2 origin, Vector2 direction)
		{
			if (OverlapPoint(origin))
			{
				return 0f;
			}
			Vector2[] c = Corners();
			float best = -1f;
			for (int i = 0; i < 4; i++)
			{
				Vector2 e = c[(i + 1) % 4] - c[i];
				float denominator = direction.x * e.y - direction.y * e.x;
				if (Mathf.Abs(denominator) < 1e-8f)
				{
					continue;
				}
				Vector2 w = c[i] - origin;
				float t = (w.x * e.y - w.y * e.x) / denominator;
				float u = (w.x * direction.y - w.y * direction.x) / denominator;
				if (t >= 0f && u >= 0f && u <= 1f && (best < 0f || t < best))
				{
					best = t;
				}
			}
			return best;
		}
	}

	/// <summary>Holds its settings; nothing moves it but MovePosition.</summary>
	public sealed class Rigidbody2D : Component
	{
		[SerializeField] bool m_IsKinematic;

		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

		public void WakeUp() { }
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { }

		/// <summary>Moves the body in x and y at once; z is kept.</summary>
		public void MovePosition(Vector2 position)
		{
			transform.position = new Vector3(position.x, position.y, transform.position.z);
		}
	}

	public class Joint2D : Behaviour
	{
		[SerializeField] Rigidbody2D m_ConnectedRigidBody;
		[SerializeField] bool m_CollideConnected;

		public Rigidbody2D connectedBody { get { return m_ConnectedRigidBody; } set { m_ConnectedRigidBody = value; } }
		public bool collideConnected { get { return m_CollideConnected; } set { m_CollideConnected = value; } }
	}

	public class AnchoredJoint2D : Joint2D
	{
		[SerializeField] Vector2 m_Anchor;
		[SerializeField] Vector2 m_ConnectedAnchor;

		public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
		public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
	}

	public sealed class DistanceJoint2D : AnchoredJoint2D
	{
		[SerializeField] float m_Distance = 1f;

		public float distance { get { return m_Distance; } set { m_Distance = value; } }
	}

	public sealed class SpringJoint2D : AnchoredJoint2D
	{
		[SerializeField] float m_Distance = 1f;
		[SerializeField] float m_Frequency = 10f;

		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		static HashSet<KeyValuePair<Collider, Collider>> s_touching = new HashSet<KeyValuePair<Collider, Collider>>();

		static Physics()
		{
			Engine.BeforeUpdate += UpdateTriggers;
			Engine.OnReset += () => s_touching.Clear();
		}

		internal static void Watch() { }

		/// <summary>The nearest enabled collider of the scene on the mask that the ray enters within maxDistance.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
				{
					continue;
				}
				float t = collider.Cast(ray);
				if (t >= 0f && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
				{
					hitInfo = new RaycastHit { collider = collider, point = ray.GetPoint(t), distance = t };
				}
			}
			return hitInfo.collider != null;
		}

		/// <summary>
		/// The object whose collider is under the screen point, as Unity finds it for OnMouse* messages:
		/// cameras from the highest depth down, 3D colliders by ray cast, 2D colliders where the ray meets their z plane.
		/// </summary>
		internal static GameObject PickObject(Vector3 screenPoint)
		{
			List<Camera> cameras = new List<Camera>(Camera.allCameras);
			cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
			foreach (Camera camera in cameras)
			{
				if (!camera.pixelRect.Contains(screenPoint))
				{
					continue;
				}
				Ray ray = camera.ScreenPointToRay(screenPoint);
				int mask = camera.cullingMask & DefaultRaycastLayers;
				float reach = camera.farClipPlane - camera.nearClipPlane;
				RaycastHit hit;
				GameObject best = Raycast(ray, out hit, reach, mask) ? hit.collider.gameObject : null;
				float bestDistance = best != null ? hit.distance : reach;
				foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
				{
					if (!collider.enabled || (mask & (1 << collider.gameObject.layer)) == 0 || Mathf.Abs(ray.direction.z) < 1e-6f)
					{
						continue;
					}
					float t = (collider.transform.position.z - ray.origin.z) / ray.direction.z;
					if (t >= 0f && t <= bestDistance && collider.OverlapPoint(ray.GetPoint(t)))
					{
						best = collider.gameObject;
						bestDistance = t;
					}
				}
				if (best != null)
				{
					return best;
				}
			}
			return null;
		}

		/// <summary>
		/// Each frame: trigger colliders whose bounds overlap a collider of an object tagged "MainCamera" (the
		/// only mover the game has) get OnTriggerEnter when that starts and OnTriggerExit when it ends; the
		/// mover's object gets the same messages with the trigger.
		/// </summary>
		static void UpdateTriggers()
		{
			List<Collider> triggers = new List<Collider>();
			List<Collider> movers = new List<Collider>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (collider.enabled && collider.gameObject.CompareTag("MainCamera"))
				{
					movers.Add(collider);
				}
				else if (collider.enabled && collider.isTrigger)
				{
					triggers.Add(collider);
				}
			}
			HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Collider trigger in triggers)
			{
				foreach (Collider mover in movers)
				{
					if (Overlap(trigger.bounds, mover.bounds))
					{
						touching.Add(new KeyValuePair<Collider, Collider>(trigger, mover));
					}
				}
			}
			foreach (KeyValuePair<Collider, Collider> pair in touching)
			{
				if (!s_touching.Contains(pair))
				{
					SendTrigger(pair, "OnTriggerEnter");
				}
			}
			foreach (KeyValuePair<Collider, Collider> pair in s_touching)
			{
				if (!touching.Contains(pair))
				{
					SendTrigger(pair, "OnTriggerExit");
				}
			}
			s_touching = touching;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}

		static void SendTrigger(KeyValuePair<Collider, Collider> pair, string message)
		{
			if (pair.Key != null && pair.Value != null)
			{
				pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
				pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static class Physics2D
	{
		/// <summary>The nearest enabled 2D collider on the mask along the ray; a zero direction finds a collider containing the origin.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers)
		{
			Vector2 dir = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
			{
				if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
				{
					continue;
				}
				float t = dir == Vector2.zero ? (collider.OverlapPoint(origin) ? 0f : -1f) : collider.Cast(origin, dir);
				if (t >= 0f && t <= distance && (best.collider == null || t < best.distance))
				{
					best = new RaycastHit2D { collider = collider, point = origin + dir * t, distance = t };
				}
			}
			return best;
		}
	}
}
