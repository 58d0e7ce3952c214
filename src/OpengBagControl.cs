/*
 * Runs the bag opening scene: a tap requests one package from GameUserData, and the returned parts
 * are revealed on up to three cards. Update polls for a tap while no open is in progress, and it
 * hides the result panel three seconds after the panel is shown. The tier comes from OpenBag.Type
 * and the remaining count from bagNumber, both set by OpenBag. _onComplete plays the open
 * animations and stores the reward sprites. Each open click then swaps a card's placeholder for
 * its stored sprite after one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class OpengBagControl : MonoBehaviour
{
    [SerializeField]
    private Image testImage;
    [SerializeField]
    private Transform PackagePos;
    [SerializeField]
    private Transform zeroPos;
    [SerializeField]
    private GameObject cardPanl;
    [SerializeField]
    private Animator CameraAnim;
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private GameObject TipsPanel;

    public List<Image> bagReword = new List<Image>();
    [SerializeField]
    private Image S_Up, S_Right, S_Down;
    /// <summary>
    /// Reward sprites stored by _onComplete and applied by the open clicks. sprite_left goes to
    /// S_Right and sprite_right goes to S_Down.
    /// </summary>
    private Sprite sprite_up, sprite_left, sprite_right;
    private GameUserData.PackageType package_type;
    private OpenBag bag_type;

    /// <summary>
    /// Packages left of the shown tier, set by OpenBag.RefreshPos. A tap opens a package only when
    /// this is above zero, and a negative value exits the scene.
    /// </summary>
    public static int bagNumber;
    /// <summary>
    /// True from the moment a tap sends its request until the card panel is closed. While it is
    /// true, taps are ignored.
    /// </summary>
    private bool isOpen;


    /// <summary>
    /// Seconds since the result panel was shown. The timer runs only while Panel_isOpen is false,
    /// and Start sets it true so the timer stays idle until the first result arrives.
    /// </summary>
    private float Panel_time;
    private bool Panel_isOpen;
    private void Start()
    {
        Panel_isOpen = true;
    }

    private void Update()
    {
        if (!isOpen)
        {
            CheckTap();
        }
        if (!Panel_isOpen)
        {
            Panel_time += Time.deltaTime;
            // After 3 seconds the panel is hidden and the timer stops until the next result.
            if (Panel_time > 3)
            {
                panel.SetActive(false);
                Panel_isOpen = true;
            }
        }

    }
    /// <summary>
    /// Any left mouse press maps OpenBag.Type to a package tier; any value other than green or
    /// whirt becomes High. If bagNumber is above zero, the press resets the cards, blocks further
    /// taps and starts OpenPackage. For example, a bagNumber of 0 makes the tap do nothing. A
    /// bagNumber of -1 leaves the scene on every call, whether or not a press happened.
    /// </summary>
    private void CheckTap()
    {

        if (Input.GetMouseButtonDown(0))
        {
            if (OpenBag.Type == OpenBag.bagType.green)
            {
                package_type = GameUserData.PackageType.Low;
            }
            else if(OpenBag.Type == OpenBag.bagType.whirt)
            {
                package_type = GameUserData.PackageType.Medium;
            }else
            {
                package_type = GameUserData.PackageType.High;
            }
            

            if (bagNumber > 0)
            {
                // Shown only when a request is sent; _onComplete closes it.
                UIManager.instance.OpenLoading();
                // Restarts the panel timer, which only runs after _onComplete clears Panel_isOpen.
                Panel_time = 0;
                StartImage();
                isOpen = true;
                StartCoroutine(GameUserData.instance.OpenPackage(package_type,_onComplete));   // 用户通过这个包获得奖励
            } 

            
        }

        if (bagNumber < 0)
        {
            OnClick_Exit();
        }
    }

    //开启的三个方向
    public void OnClick_OpenUp()
    {
        SoundsManager.instance.Built_PlayBuilt();
        PackagePos.GetChild(0).GetComponent<Animator>().SetTrigger("card1");
        StartCoroutine(wait(1.0f, S_Up, sprite_up));
    }

    public void OnClick_OpenLeft()
    {
        SoundsManager.instance.Built_PlayBuilt();
        PackagePos.GetChild(0).GetComponent<Animator>().SetTrigger("card2");
        StartCoroutine(wait(1.0f, S_Right, sprite_left));

    }

    public void OnCLick_OpenRight()
    {
        SoundsManager.instance.Built_PlayBuilt();
        PackagePos.GetChild(0).GetComponent<Animator>().SetTrigger("card3");
        StartCoroutine(wait(1.0f, S_Down, sprite_right));

    }

    private IEnumerator wait(float time, Image image, Sprite sprite)
    {
        // The delay lets the card animation play before the sprite changes.
        yield return new WaitForSeconds(time);
        image.sprite = sprite;

    }

    //退出抽取界面
    public void OnClick_cardPanelExit()
    {
        SoundsManager.instance.Built_PlayBuilt();
        isOpen = false;
        if (PackagePos.childCount > 0)
        {
            PackagePos.GetChild(0).GetComponent<Animator>().SetTrigger("close");
        }
        cardPanl.SetActive(false);
    }

    //退出背包界面
    public void OnClick_Exit()
    {
        OnClick_cardPanelExit();
        if (PackagePos.childCount > 0)
        {
            PackagePos.GetChild(0).transform.parent = zeroPos;
        }
        UIManager.instance.PackageNumber();
        UIManager.instance.OnClick_Backage();
        gameObject.SetActive(false);

    }


    // 开启背包获取奖励时所需的回调事件。
    private void _onComplete(GameUserData.Item item)
    {
        Animator animator = PackagePos.GetComponentInChildren<Animator>();

        Panel_isOpen = false;
        panel.SetActive(true);
        if (item.partNames != null && item.partNames.Length > 0)
        {
            animator.SetTrigger("open3");

            GameAvatarDatabase avatar_database = GameAvatarSystem.database;

            // More than three names still fill only the three cards.
            if (item.partNames.Length >= 3)
            {
                animator.SetTrigger("open");
                animator.SetTrigger("open1");
                animator.SetTrigger("open2");

                S_Up.gameObject.SetActive(true);
                S_Right.gameObject.SetActive(true);
                S_Down.gameObject.SetActive(true);

                sprite_up = avatar_database.parts[item.partNames[0]].sprite;
                sprite_left = avatar_database.parts[item.partNames[1]].sprite;
                sprite_right = avatar_database.parts[item.partNames[2]].sprite;


            }
            else if (item.partNames.Length == 2)
            {

                animator.SetTrigger("open");
                animator.SetTrigger("open1");

                S_Up.gameObject.SetActive(true);
                S_Right.gameObject.SetActive(true);

                sprite_up = avatar_database.parts[item.partNames[0]].sprite;
                sprite_left = avatar_database.parts[item.partNames[1]].sprite;
            }
            else if (item.partNames.Length == 1)
            {
                animator.SetTrigger("open");
                S_Up.gameObject.SetActive(true);
                sprite_up = avatar_database.parts[item.partNames[0]].sprite;

            }


            PackagePos.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().Play();
        }
        else
        {

            TipsPanel.SetActive(true);
        }
        UIManager.instance.CloseLoading();
        cardPanl.SetActive(true);

    }

    /// <summary>
    /// Resets every card to the placeholder sprite and hides it, so a new result starts from blank
    /// cards.
    /// </summary>
    private void StartImage()
    {
        S_Up.sprite = testImage.sprite;
        S_Right.sprite = testImage.sprite;
        S_Down.sprite = testImage.sprite;

        S_Up.gameObject.SetActive(false);
        S_Right.gameObject.SetActive(false);
        S_Down.gameObject.SetActive(false);

    }
}
