// Stand-in for Unity's UnityEngine.UI (no Unity here): the uGUI components as plain serialized data and events, no
// renderer. DeviceConsole plays the touch screen that clicks, presses and toggles them.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		[field: SerializeField] public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;

		// A UI object's transform is a RectTransform, as in Unity.
		internal override void Added()
		{
			if (!(transform is RectTransform))
				gameObject.AddComponent<RectTransform>();
		}
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[field: SerializeField] public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		[field: SerializeField] public Texture texture { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		[field: SerializeField] public bool interactable { get; set; } = true;
		protected virtual void Awake() { }
		protected virtual void OnDestroy() { }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; } = new ToggleEvent();
		[SerializeField] bool _isOn;

		public bool isOn
		{
			get => _isOn;
			set
			{
				if (_isOn == value) return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
