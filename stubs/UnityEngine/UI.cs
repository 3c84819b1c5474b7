// Stand-in for the Unity engine: UnityEngine.UI (Graphic, Image, RawImage, Text, Selectable, Button, InputField, Slider, Toggle, CanvasScaler).
// User actions, as a user makes them:
//   Button.Press()              selects the button's object in EventSystem.current, then invokes onClick
//                               if the button is interactable, enabled and active.
//   InputField.SubmitText(s)    sets text and raises onEndEdit(s), as typing and pressing Enter does.
//   Slider.value = v / Toggle.isOn = b   set as a drag or click would; onValueChanged is raised when
//                               the value changes. Slider.Drag(v) also sends pointer down/up to the
//                               object's IPointerDownHandler/IPointerUpHandler scripts around the change.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public Image image => GetComponent<Image>();
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public void Press()
		{
			EventSystem.current.SetSelectedGameObject(gameObject);
			if (interactable && enabled && gameObject.activeInHierarchy)
				onClick.Invoke();
		}
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }
		public void ActivateInputField() { isFocused = true; }

		public void SubmitText(string value)
		{
			text = value;
			isFocused = false;
			onEndEdit.Invoke(value);
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		float mValue;
		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;

		public float value
		{
			get => mValue;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == mValue) return;
				mValue = v;
				onValueChanged.Invoke(v);
			}
		}

		public void Drag(float to)
		{
			var data = new PointerEventData();
			var comps = gameObject.mComponents.ToArray();
			foreach (var c in comps) (c as IPointerDownHandler)?.OnPointerDown(data);
			value = to;
			foreach (var c in comps) (c as IPointerUpHandler)?.OnPointerUp(data);
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool mIsOn;

		public bool isOn
		{
			get => mIsOn;
			set
			{
				if (value == mIsOn) return;
				mIsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public float scaleFactor { get; set; } = 1f;
	}
}
