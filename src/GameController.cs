/*
 * Turns double taps on either half of the screen into onLeft or onRight. A tap fires only if the
 * previous tap was on the same half less than clickTime seconds earlier.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GameController : MonoBehaviour, IPointerClickHandler {
	public UnityEvent onLeft;
	public UnityEvent onRight;
	public float clickTime = 0.2f;
	float __clickTime;
	ClickType __clickType;

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
		// On a 1920-pixel-wide screen, x below 960 counts as left.
		if (eventData.position.x < Screen.width * 0.5f) {
			if (__clickType == ClickType.Left) {
				if (Time.time - __clickTime < clickTime && onLeft != null) {
					onLeft.Invoke();
				}
			}
			// Updated on every tap, so three quick taps fire twice.
			__clickTime = Time.time;
			__clickType = ClickType.Left;
		}
		else {
			if (__clickType == ClickType.Right) {
				if (Time.time - __clickTime < clickTime && onRight != null) {
					onRight.Invoke();
				}
			}
			__clickTime = Time.time;
			__clickType = ClickType.Right;
		}
	}

	enum ClickType {
		None,
		Left,
		Right,
	}
}
