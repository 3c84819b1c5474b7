/*
 * Adds hover animation to a slider handle when the object has both an EventTrigger and an
 * Animator. Pointer enter and exit set the Animator's "over" bool, and TriggerShow fires a
 * one-time "show" trigger at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SliderHandleScript : MonoBehaviour {
	public Animator Animator;
	public bool TriggerShow = true;

	void Start () {
		EventTrigger trigger = GetComponent<EventTrigger>();
		if (trigger != null) {
			// An Animator assigned in the inspector is kept, and only a missing one is looked up
			// on this object. Without either, nothing is wired.
			if (Animator == null) {
				Animator = GetComponent<Animator>();
			}
			if (Animator != null) {
				if (TriggerShow) {
					Animator.SetTrigger("show");
				}
				
				EventTrigger.Entry entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerEnter;
				entry.callback.AddListener((data) =>
				                           {
					Animator.SetBool("over", true);
				});
				
				trigger.triggers.Add(entry);
				
				entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerExit;
				entry.callback.AddListener((data) =>
				                           {
					Animator.SetBool("over", false);
				});
				
				trigger.triggers.Add(entry);

			}
		}
	}
	
	void Update () {
	
	}
}
