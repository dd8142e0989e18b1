// Stands in for UnityEngine.EventSystems: EventSystem, BaseEventData, PointerEventData,
// RaycastResult and EventTrigger. There is no UI raycaster: the stand-in reports no pointer over UI
// (IsPointerOverGameObject is false, RaycastAll finds nothing), so every tap reaches the game.
// - EventSystem.current is the first enabled EventSystem (registered in OnEnable, removed in
//   OnDisable), as in Unity, skipping destroyed ones; null when the scene has none.
// - EventTrigger keeps its entries (eventID + callback) as the host wires them; OnPointerUp invokes
//   the callbacks of the PointerUp entries in order (the back key's BackButton calls it).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		public static EventSystem current {
			get {
				s_EventSystems.RemoveAll(es => es == null);
				return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
			}
		}

		void OnEnable()
		{
			s_EventSystems.Add(this);
		}

		void OnDisable()
		{
			s_EventSystems.Remove(this);
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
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

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public enum EventTriggerType
	{
		PointerUp = 3,
	}

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerUp;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			foreach (Entry e in triggers.ToArray()) {
				if (e != null && e.eventID == EventTriggerType.PointerUp && e.callback != null)
					e.callback.Invoke(eventData);
			}
		}
	}
}
