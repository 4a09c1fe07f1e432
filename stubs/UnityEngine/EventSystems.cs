// Stand-in for Unity's UnityEngine.EventSystems: the event system object and the pointer handler types; there is no UI raycasting.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		/// <summary>The event system enabled first; cleared when it is disabled.</summary>
		public static EventSystem current { get; set; }

		/// <summary>The first enabled input module on the event system's object.</summary>
		public BaseInputModule currentInputModule
		{
			get
			{
				foreach (BaseInputModule module in GetComponents<BaseInputModule>())
				{
					if (module.enabled)
					{
						return module;
					}
				}
				return null;
			}
		}

		protected virtual void OnEnable()
		{
			if (current == null)
			{
				current = this;
			}
		}

		protected virtual void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
		}

		/// <summary>Nothing is drawn, so no pointer is ever over a UI object.</summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
	}

	public class StandaloneInputModule : BaseInputModule
	{
	}

	public class TouchInputModule : BaseInputModule
	{
	}

	public class EventTrigger : MonoBehaviour
	{
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		/// <summary>The sprite's texture rect in UV space: (xMin, yMin, xMax, yMax).</summary>
		public static Vector4 GetInnerUV(Sprite sprite)
		{
			Texture2D texture = sprite.texture;
			if (texture == null || texture.width == 0 || texture.height == 0)
			{
				return new Vector4(0, 0, 1, 1);
			}
			Rect r = sprite.textureRect;
			return new Vector4(r.xMin / texture.width, r.yMin / texture.height, r.xMax / texture.width, r.yMax / texture.height);
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Assertions
{
	public class AssertionException : System.Exception
	{
		public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage)) { }
	}
}
