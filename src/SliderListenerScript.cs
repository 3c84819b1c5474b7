/*
 * Reports the value of the Slider on the same object when the pointer goes down on it (BeginDrag)
 * and when it is released (EndDrag). Both events share one delegate type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public delegate void EndSliderDragEventHandler(float value);

public class SliderListenerScript : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

	public event EndSliderDragEventHandler BeginDrag;
	public event EndSliderDragEventHandler EndDrag;

	public void OnPointerUp(PointerEventData eventData) {
		// The null check skips the call when no handler is subscribed.
		if (EndDrag != null) {
			EndDrag(gameObject.GetComponent<Slider>().value);
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		if (BeginDrag != null) {
			BeginDrag(gameObject.GetComponent<Slider>().value);
		}
	}
}
