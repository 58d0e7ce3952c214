using UnityEngine;

/// <summary>
/// 進度條
/// </summary>
public class Progressbar : MonoBehaviour {

#region Enum
	/// <summary>
	/// 排列
	/// </summary>
	public enum Layout {
		/// <summary>
		/// 從左往右
		/// </summary>
		LeftToRight,
		/// <summary>
		/// 從右往左
		/// </summary>
		RightToLeft,
		/// <summary>
		/// 從上往下
		/// </summary>
		UpToDown,
		/// <summary>
		/// 從下往上
		/// </summary>
		DownToUp
	}
#endregion


#region Field
	/// <summary>
	/// 排列
	/// </summary>
	public Layout layout;
	/// <summary>
	/// 平滑時間
	/// </summary>
	public float smoothTime;
	/// <summary>
	/// 最加速度
	/// </summary>
	public float maxSpeed;

	// 目前速度
	private float __speed;
	// 目前值
	private float __current;
	// 目標值
	private float __target;
#endregion


#region Property
	/// <summary>
	/// 值
	/// </summary>
	public float value {
		get {
			return __target;
		}
		set {
			// Clamped to 0..1, so a value of 1.4 becomes 1 and -0.2 becomes 0; only the target
			// changes here, and Update eases the shown value toward it.
			__target = Mathf.Clamp01(value);
		}
	}
#endregion


#region Function
	/// <summary>
	/// 重設
	/// </summary>
	public void Reset() {
		// Jumps the bar straight to the target and skips the SmoothDamp animation in Update.
		__current = __target;
	}


	// 更新
	void Update() {
		// Objects without a RectTransform get no resize, because the bar is drawn purely through
		// anchors.
		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform == null) {
			return;
		}

		// 設定大小
		__current = Mathf.SmoothDamp(__current, __target, ref __speed, smoothTime, maxSpeed);
		Vector2 max = rectTransform.anchorMax;
		Vector2 min = rectTransform.anchorMin;
		switch (layout) {
		case Layout.LeftToRight:
			// Moves the anchor box instead of resizing it: at 0.3 it spans -0.7..0.3, so 30% of
			// the box stays inside the parent.
			min.x = __current - 1f;
			max.x = __current;
			break;
		case Layout.RightToLeft:
			// Mirrors the left-to-right case: at 0.3 it spans 0.7..1.7, so only the part between
			// 0.7 and 1 is inside the parent.
			min.x = 1f - __current;
			max.x = 2f - __current;
			break;
		case Layout.UpToDown:
			min.y = 1f - __current;
			max.y = 2f - __current;
			break;
		case Layout.DownToUp:
			min.y = __current - 1f;
			max.y = __current;
			break;
		}
		rectTransform.anchorMax = max;
		rectTransform.anchorMin = min;
	}
#endregion
}
