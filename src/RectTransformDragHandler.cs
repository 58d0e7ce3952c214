using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// UI拖曳處理器
/// </summary>
public class RectTransformDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

#region Class
	/// <summary>
	/// 偏移
	/// </summary>
	[System.Serializable]
	public class OffsetEvent : UnityEvent<Vector2> {
	}
#endregion


#region Field
	/// <summary>
	/// 自動結束時間
	/// </summary>
	public float time;
	/// <summary>
	/// 縮放
	/// </summary>
	public Vector2 scale;
	/// <summary>
	/// 目標
	/// </summary>
	public Transform target;
	/// <summary>
	/// 移動事件
	/// </summary>
	public OffsetEvent onMove;
	/// <summary>
	/// 結束事件
	/// </summary>
	public OffsetEvent onEnd;

	// 是否結束
	private bool __isEnd;
	// 偏移
	private Vector2 __offset;
	// 位置
	private Vector2 __position;
#endregion


#region Interface
	// @Description: 開始拖曳
	// @param:       (data) 資料
	void IBeginDragHandler.OnBeginDrag(PointerEventData data) {
		// Stores where the drag started in local space; every later offset is measured from this
		// point.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, data.position,
			data.enterEventCamera, out __position);
		__offset = Vector2.zero;

		// 自動結束
		__isEnd = false;
		// A positive time ends the drag by itself after that many seconds, and restarting cancels
		// any earlier pending End.
		if (time > 0f) {
			CancelInvoke("End");
			Invoke("End", time);
		}
	}


	// @Description: 拖曳
	// @param:       (data) 資料
	void IDragHandler.OnDrag(PointerEventData data) {
		// After End, whether called by the timer or directly, the remaining drag events are
		// ignored until the next begin drag.
		if (__isEnd) {
			return;
		}

		// 設定位置
		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform == null) {
			return;
		}
		Vector3 position = data.position;
		Camera camera = data.enterEventCamera;
		if (target != null) {
			// Falls back to the main camera, and places the target one unit beyond the near clip
			// plane so that it stays visible.
			camera = camera == null ? Camera.main : camera;
			if (camera != null) {
				position.z = camera.nearClipPlane + 1f;
				position = camera.ScreenToWorldPoint(position);
			}
			target.position = position;
		}

		// 計算偏移
		Vector2 result;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, data.position,
			data.enterEventCamera, out result);
		__offset = result - __position;
		// Scale is applied only when onMove exists, so without a listener onEnd gets the unscaled
		// offset.
		if (onMove != null) {
			__offset.x *= scale.x;
			__offset.y *= scale.y;
			onMove.Invoke(__offset);
		}
	}


	// @Description: 結束拖曳
	// @param:       (data) 資料
	void IEndDragHandler.OnEndDrag(PointerEventData data) {
		End();
	}
#endregion


#region Function
	/// <summary>
	/// 結束
	/// </summary>
	public void End() {
		// Guards against calling End twice, once from the timer and once from OnEndDrag, so onEnd
		// fires once.
		if (__isEnd) {
			return;
		}
		__isEnd = true;

		if (onEnd != null) {
			onEnd.Invoke(__offset);
		}
	}
#endregion
}
