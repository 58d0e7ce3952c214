/*
 * Holds the toggle, image and NEW marker that one avatar entry uses.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 头像类，主要用于装配完显示UI
/// </summary>
public class AvatarStyle : MonoBehaviour
{
    #region 
    public Toggle toggle;
    public Image image;
    public GameObject newMask;  // "NEW"标签
    #endregion
}
