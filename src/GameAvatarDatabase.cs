using UnityEngine;


/// <summary>
/// 遊戲角色圖塊資料庫
/// </summary>
public class GameAvatarDatabase : ScriptableObject {

#region Struct
	/// <summary>
	/// 條件
	/// </summary>
	[System.Serializable]
	public struct Condition {
		/// <summary>
		/// 是否為否定
		/// </summary>
		public bool isNegative;
		/// <summary>
		/// 標籤
		/// </summary>
		public string label;
	}


	/// <summary>
	/// 群組
	/// </summary>
	[System.Serializable]
	public struct Group {
		/// <summary>
		/// 是否允許關閉切換
		/// </summary>
		public bool isAllowSwitchOff;
		/// <summary>
		/// 群組
		/// </summary>
		public string group;
		/// <summary>
		/// 圖塊
		/// </summary>
		public Sprite sprite;
	}
	

	/// <summary>
	/// 資訊
	/// </summary>
	[System.Serializable]
	public struct Info {
		/// <summary>
		/// 角色圖塊名稱
		/// </summary>
		public string avatarName;
		/// <summary>
		/// 條件陣列
		/// </summary>
		public Condition[] conditions;
		/// <summary>
		/// 是否為否定
		/// </summary>
		public bool isNegative;
	}


	/// <summary>
	/// 部位
	/// </summary>
	[System.Serializable]
	public struct Part {
		/// <summary>
		/// 名稱
		/// </summary>
		public string name;
		/// <summary>
		/// 標籤
		/// </summary>
		public string label;
		/// <summary>
		/// 群組
		/// </summary>
		public string group;
		/// <summary>
		/// 圖塊
		/// </summary>
		public Sprite sprite;
		/// <summary>
		/// 資訊陣列
		/// </summary>
		public Info[] infos;
	}
#endregion


#region Class
	/// <summary>
	/// 部位字典
	/// </summary>
	[System.Serializable]
	public class Parts : Dictionary<Part> {
	}


	/// <summary>
	/// 群組字典
	/// </summary>
	[System.Serializable]
	public class Groups : Dictionary<Group> {
	}
#endregion


#region Field
	/// <summary>
	/// 部位字典
	/// </summary>
	[DictionaryAttribute]
	public Parts parts;
	/// <summary>
	/// 群組字典
	/// </summary>
	[DictionaryAttribute]
	public Groups groups;
#endregion
}
