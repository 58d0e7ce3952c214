/*
 * Snaps a ScrollRect to the nearest cell once dragging stops. FixedUpdate counts the content's
 * active children and measures content and viewport along axis with GetSize. It turns the
 * normalized scroll position into a cell index through the overridable GetIndex. While __isMove is
 * set, it writes a SmoothDamp velocity toward that cell into the ScrollRect. The drag callbacks
 * clear and restore __isMove, and Start caches the ScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 捲軸檢視處理器
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
	
#region Field
	/// <summary>
	/// 軸
	/// </summary>
	public RectTransform.Axis axis;
	/// <summary>
	/// 大小
	/// </summary>
	public float cellSize = 323.4f;
	/// <summary>
	/// 平滑時間
	/// </summary>
	public float smoothTime;
	/// <summary>
	/// 最加速度
	/// </summary>
	public float maxSpeed;

	// 是否移動
	private bool __isMove;
	// 捲軸檢視
	private ScrollRect __scrollRect;
#endregion


#region Property
	/// <summary>
	/// 捲軸檢視
	/// </summary>
	public ScrollRect scrollRect {
		get {
			return __scrollRect;
		}
	}
#endregion
	

#region Function
	/// <summary>
	/// 取得索引
	/// </summary>
	/// <returns>索引</returns>
	/// <param name="index">索引</param>
	public virtual float GetIndex(float index) {
		// Rounds to the nearest cell, and Mathf.Round sends .5 to the even number, so 2.5 gives 2.
		return Mathf.Round(index);
	}


	/// <summary>
	/// 取得大小
	/// </summary>
	/// <returns>大小</returns>
	/// <param name="rectTransform">介面圖塊</param>
	/// <param name="axis">軸</param>
	public static float GetSize(RectTransform rectTransform, RectTransform.Axis axis) {
		// A null rect counts as size 0, including a parent that is not a RectTransform, and this
		// ends the recursion.
		if (rectTransform == null) {
			return 0f;
		}
		float min = rectTransform.anchorMin[(int)axis];
		float max = rectTransform.anchorMax[(int)axis];
		
		// 相同
		if (Mathf.Approximately(min, max)) {
			// 刷新介面配置群組
			LayoutGroup layoutGroup = rectTransform.GetComponent<LayoutGroup>();
			// With equal anchors the size is sizeDelta alone, so the layout group and fitter are
			// applied first to bring it up to date.
			if (layoutGroup != null) {
				switch (axis) {
				case RectTransform.Axis.Horizontal:
					layoutGroup.SetLayoutHorizontal();
					break;
				case RectTransform.Axis.Vertical:
					layoutGroup.SetLayoutVertical();
					break;
				}
			}
		
			// 刷新內容大小匹配
			ContentSizeFitter contentSizeFitter = rectTransform.GetComponent<ContentSizeFitter>();
			if (contentSizeFitter != null) {
				switch (axis) {
				case RectTransform.Axis.Horizontal:
					contentSizeFitter.SetLayoutHorizontal();
					break;
				case RectTransform.Axis.Vertical:
					contentSizeFitter.SetLayoutVertical();
					break;
				}
			}
			return rectTransform.sizeDelta[(int)axis];
		
		// 不同
		} else {
			// Parent size times the anchor span plus the offsets: parent 400, anchors 0 to 1,
			// offsetMin 10 and offsetMax -10 give 380.
			float size = GetSize(rectTransform.parent as RectTransform, axis);
			return size * max + rectTransform.offsetMax[(int)axis] -
				size * min - rectTransform.offsetMin[(int)axis];
		}
	}


	public void Start() {
		__scrollRect = GetComponent<ScrollRect>();
		__isMove = true;
	}


	// @Description: 開始拖曳時
	// @param:       (eventData) 事件資料
	public virtual void OnBeginDrag(PointerEventData eventData) {
		__isMove = false;
	}


	// @Description: 結束拖曳時
	// @param:       (eventData) 事件資料
	public virtual void OnEndDrag(PointerEventData eventData) {
		__isMove = true;
	}


	void FixedUpdate() {
		if (__scrollRect == null) {
			return;
		}
		RectTransform content = __scrollRect.content;
		if (content == null) {
			return;
		}

		// 計算內容數量
		int count = 0;
		foreach (Transform cell in content) {
			GameObject cellObject = cell.gameObject;
			if (cellObject != null && cellObject.activeSelf) {
				++count;
			}
		}
		// With no active cells there is nothing to snap to, and size below would divide by zero.
		if (count < 1) {
			return;
		}
		
		// 計算圖塊大小
		float cellTotal = GetSize(content, axis);
		if (Mathf.Approximately(cellTotal, 0f)) {
			return;
		}
		float viewportSize = GetSize(__scrollRect.viewport, axis);
		float space = (cellSize - viewportSize) * .5f;
		float size = cellTotal / count;
		float range = cellTotal - viewportSize;

		// 取得被選取的索引
		float offset = axis == RectTransform.Axis.Horizontal ?
			__scrollRect.horizontalNormalizedPosition :
			__scrollRect.verticalNormalizedPosition;
		// With cellSize 100, a 200 viewport and five cells over 500, space is -50, size 100 and
		// range 300. Normalized 0.5 gives (150+50)/100, so index 2 and target 150, and both are
		// then negated into content positions.
		float index = GetIndex(Mathf.Clamp((offset * range - space) / size, 0f, count - 1f));
		float targetContentPosition = index * size + space + (size - cellSize) * index / count;
		offset *= -range;
		targetContentPosition = -targetContentPosition;

		// 捲動捲軸檢視
		if (__isMove) {
			Vector2 velocity = __scrollRect.velocity;
			switch (axis) {
			case RectTransform.Axis.Horizontal:
				// Only the velocity written through ref is used, and it is stored back into the
				// ScrollRect.
				Mathf.SmoothDamp(offset, targetContentPosition, ref velocity.x, smoothTime, maxSpeed);
				break;
			case RectTransform.Axis.Vertical:
				Mathf.SmoothDamp(offset, targetContentPosition, ref velocity.y, smoothTime, maxSpeed);
				break;
			}
			__scrollRect.velocity = velocity;
		}
	}
#endregion
}
