// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEngine.Events: components that hold their state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners are serialized, as persistent calls are: Instantiate copies them with their targets remapped into the copy.</summary>
	public class UnityEvent
	{
		[SerializeField] List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in m_listeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0>
	{
		[SerializeField] List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	/// <summary>
	/// Empty in this stub; Unity's MaskableGraphic adds members such as maskable.
	/// </summary>
	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		/// <summary>Sizes the rect to the sprite's pixel size at the canvas' 100 pixels per unit.</summary>
		public void SetNativeSize()
		{
			if (m_Sprite != null && rectTransform != null)
			{
				float scale = 100f / m_Sprite.pixelsPerUnit;
				rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width * scale, m_Sprite.rect.height * scale);
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting a new value raises onValueChanged, as a click on the toggle does.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn != value)
				{
					m_IsOn = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		[SerializeField] Text m_TextComponent;
		[SerializeField] OnChangeEvent m_OnValueChange = new OnChangeEvent();

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public OnChangeEvent onValueChange { get { return m_OnValueChange; } set { m_OnValueChange = value; } }

		/// <summary>A new text shows in the text component and raises onValueChange, as typing does.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text != (value ?? ""))
				{
					m_Text = value ?? "";
					if (m_TextComponent != null)
					{
						m_TextComponent.text = m_Text;
					}
					m_OnValueChange.Invoke(m_Text);
				}
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] float m_VerticalNormalizedPosition = 1f;

		public float verticalNormalizedPosition { get { return m_VerticalNormalizedPosition; } set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);

		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] float m_AspectRatio = 1f;

		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Empty in this stub: none of Unity's Canvas members, such as renderMode or sortingOrder,
	/// exist here.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Component
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}
}
