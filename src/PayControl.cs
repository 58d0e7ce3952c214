/*
 * Switches the pay screen between a money tab and a gold tab. Each tab shows only the PayGroup
 * children whose Pay.MoneryOrGold is 1 or 2 respectively, and it marks the matching tab button.
 * Start registers the static instance and opens the money tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class PayControl : MonoBehaviour
{

    [SerializeField]
    private Transform PayGroup;
    [SerializeField]
    private Transform Btn;

    public static PayControl instance;

    private void Start()
    {
        instance = this;

        OnClick_isMonery();
    }

    public void OnClick_isMonery()
    {
        _RefreshBtn(true);
        _isValue(1);
    }

    public void OnClick_isGold()
    {

        _RefreshBtn(false);
        _isValue(2);

    }


    /// <summary>
    /// Hides each child and shows it again only on a match, so a num of 3 would leave every child
    /// hidden.
    /// </summary>
    private void _isValue(int num)
    {
        for (int i = 0; i < PayGroup.childCount; i++)
        {
            PayGroup.GetChild(i).gameObject.SetActive(false);
            Pay pay = PayGroup.GetChild(i).GetComponent<Pay>();
            if (pay.MoneryOrGold == num)
            {
                PayGroup.GetChild(i).gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// The first child of each tab button is its selected marker, and only one of the two markers
    /// is shown.
    /// </summary>
    private void _RefreshBtn(bool open)
    {
        Btn.GetChild(0).GetChild(0).gameObject.SetActive(open);
        Btn.GetChild(1).GetChild(0).gameObject.SetActive(!open);

    }
}
