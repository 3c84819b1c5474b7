// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem, EventTrigger, event data, pointer handler interfaces).
// EventSystem.current is made on first use on a new GameObject "EventSystem" kept across scenes.
// No UI hit testing is done: IsPointerOverGameObject() is always false.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData { }
	public class BaseEventData : AbstractEventData { }
	public class PointerEventData : BaseEventData { }

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem sCurrent;

		public static EventSystem current
		{
			get
			{
				if (sCurrent == null)
				{
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					sCurrent = go.AddComponent<EventSystem>();
				}
				return sCurrent;
			}
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public bool IsPointerOverGameObject() => false;
	}

	public enum EventTriggerType
	{
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll,
		UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
	}

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers { get; set; } = new List<Entry>();
	}
}
