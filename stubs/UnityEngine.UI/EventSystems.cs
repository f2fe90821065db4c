// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData (no Unity here): the pointer that DeviceConsole's
// press/release send to a Selectable.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public int pointerId { get; set; }
	}
}
