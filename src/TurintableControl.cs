/*
 * Runs a prize wheel in two modes chosen by the static Turntable.isDay: a normal spin, and a luck
 * spin that needs at least cost_gold gold and uses larger prize tables. A spin plays the wheel
 * animations and asks GameUserData.PlayTurntable for the prize. _OnComplete then maps that prize
 * to a sprite, label and amount, and waitFor writes the result into slot 0 and shows the Tips
 * panel. Claiming clears isDay, so the next spin is a luck spin, and waitEffects restores the
 * buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TurintableControl : MonoBehaviour {

    [SerializeField] private Animator panAnim;
    [SerializeField] private Animator dengAnim;
    [SerializeField] private Animator BackAnim;
    [SerializeField] private Animator topAnim;


    [SerializeField] private Image monery;
    [SerializeField] private Image gold;
    [SerializeField] private Image green_bag;
    [SerializeField] private Image white_bag;
    [SerializeField] private Image gold_bag;

    [SerializeField] private GameObject Tips;

    [SerializeField] private Button StartTurntable;
    [SerializeField] private Button Obtain;
    [SerializeField] private Button Exit;
    [SerializeField] private Text ObtainText;

    [SerializeField] private GameObject TeXiao;

    [SerializeField] private GameResources gameResources;
    private int costMonery;

    /// <summary>
    /// Order matters: _OnComplete picks by index, with 0 for gold, 1 for money and 2 to 4 for the
    /// three bag grades, matching the list built in Awake.
    /// </summary>
    public List<Image> rewordSprite;
    public static int cost_gold = 2;
    public List<int> bagValue;
    public List<int> moneryValue;
    public List<int> goldValue;
    /// <summary>
    /// spr and val are shared by startReadList, _OnComplete and waitFor; whichever writes last
    /// wins.
    /// </summary>
    private Image spr;
    private int val;
    private string spr_name;
    public static bool isFirst = false;

    public List<GameObject> rewordList = new List<GameObject>();

    private void Awake() {
        rewordSprite = new List<Image>() { gold,monery,green_bag,white_bag,gold_bag };
        // These are normal-mode values; the luck branch of OnClick_StartButton replaces all three
        // lists.
        bagValue = new List<int>() { 1, 5, 10 };
        moneryValue = new List<int>() { 1000, 10000, 100000 };
        goldValue = new List<int>() { 10, 100 };
    }
    private void Start()
    {
        startReadList();
    }
    public void OnClick_StartButton()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.instance.OpenLoading();
        if (Turntable.isDay)
        {//如果是普通大转盘状态
            panAnim.SetTrigger("start");
            dengAnim.SetTrigger("start");
            BackAnim.SetTrigger("start");
            StartTurntable.enabled = false;
            Exit.gameObject.SetActive(false);
            StartCoroutine(GameUserData.instance.PlayTurntable(_OnComplete));
        }//幸运大转盘状态
        else
        {
            cost_gold = 2;
            // The larger tables are swapped in before the gold check, so they apply even when the
            // player is sent to pay instead.
            bagValue = new List<int>() { 5, 10, 20 };
            moneryValue = new List<int>() { 10000, 100000, 200000 };
            goldValue = new List<int>() { 10, 100, 200 };
            if (GameUserData.instance.gold < cost_gold)
            {//钻石不够
                UIManager.instance.OnClick_Pay();
                return;
            }
            panAnim.SetTrigger("start");
            dengAnim.SetTrigger("start");
            BackAnim.SetTrigger("start");
            StartTurntable.enabled = false;
            Exit.gameObject.SetActive(false);
            StartCoroutine(GameUserData.instance.PlayTurntable(_OnComplete));
            gameResources.Collect();
        }
    }

    public void OnClick_Obtain()
    {
        SoundsManager.instance.OnLine_reciv();
        dengAnim.SetTrigger("close");
        BackAnim.SetTrigger("close");
        // From here on, the static flag puts the wheel in luck mode.
        Turntable.isDay = false;
        gameResources.Collect();
        // Tips' first child button cannot be pressed again until waitEffects re-enables it 0.5 s
        // later.
        Tips.transform.GetChild(0).GetComponent<Button>().interactable = false;
        TeXiao.SetActive(true);
            StartCoroutine(waitEffects(0.5f));
    }

    void _OnComplete(GameUserData.Item item)
    {
        UIManager.instance.CloseLoading();
        // The first positive field wins; for example, gold 0 and money 10000 picks the money
        // sprite and label with val 10000.
        if (item.gold > 0)
        {
            spr = rewordSprite[0];
            spr_name = "个金砖";
            val = item.gold;
        }
        else if (item.money > 0)
        {
            spr = rewordSprite[1];
            spr_name = "钞票";
            val = item.money;
        }
        else if (item.lowPackage > 0)
        {
            spr = rewordSprite[2];
            spr_name = "个普通背包";
            val = item.lowPackage;
        }
        else if (item.mediumPackage > 0)
        {
            spr = rewordSprite[3];
            spr_name = "个中级背包";
            val = item.mediumPackage;
        }
        else if (item.highPackage > 0)
        {
            spr = rewordSprite[4];
            spr_name = "个高级背包";
            val = item.highPackage;
        }
        else
            return;
        panAnim.SetTrigger("end");
        StartCoroutine(waitFor(1.5f));
    }

    void startReadList()
    {
        int first;
        if (Turntable.isDay)
            first = 0;
        else
            first = 1;
        // In luck mode slot 0 is left for the real prize; in normal mode it also gets a random
        // decoy until TrueReword overwrites it.
        for (int i = first; i < rewordList.Count; i++)
        {
            // All three bag sprites draw their amount from bagValue, whatever their grade.
            spr = rewordSprite[UnityEngine.Random.Range(0, rewordSprite.Count)];
            if (spr == gold)
            {
                val = goldValue[UnityEngine.Random.Range(0, goldValue.Count)];
            }
            else if (spr == monery)
            {
                val = moneryValue[UnityEngine.Random.Range(0, moneryValue.Count)];
            }
            else
            {
                val = bagValue[UnityEngine.Random.Range(0, bagValue.Count)];
            }
            // Each slot needs an Image at child 0 and a Text at child 1.
            rewordList[i].transform.GetChild(0).GetComponent<Image>().sprite = spr.sprite;
            rewordList[i].transform.GetChild(1).GetComponent<Text>().text = val.ToString();
        }
    }

    void TrueReword(Image image,string value)
    {
        rewordList[0].transform.GetChild(0).GetComponent<Image>().sprite = image.sprite;
        rewordList[0].transform.GetChild(1).GetComponent<Text>().text = value;
        // Uses the val field rather than the value argument; the two match when waitFor calls
        // this.
        ObtainText.text = "恭喜：获得了" + val.ToString()+spr_name;
    }

    public void showReword()
    {
        Tips.SetActive(true);
        // Only normal mode touches the button, which was already disabled when the spin began.
        if(Turntable.isDay)
            StartTurntable.enabled = false;
        else
            return;
    }

    IEnumerator waitFor(float time)
    {
        // The result shows 1.5 s after the end trigger, and the Tips panel 1 s after that.
        yield return new WaitForSeconds(time);
        // Must run before startReadList, which overwrites spr and val with random decoys.
        TrueReword(spr, val.ToString());
        if (!Turntable.isDay)
            startReadList();
        yield return new WaitForSeconds(1);
        showReword();
    }

    IEnumerator waitEffects(float time)
    {
        yield return new WaitForSeconds(time);
        StartTurntable.enabled = true;
        // isDay was cleared in OnClick_Obtain, so ShowWheel now switches to the luck wheel.
        Turntable.instance.ShowWheel();
        if(!Turntable.isDay)
            Exit.gameObject.SetActive(true);
        Tips.SetActive(false);
        TeXiao.SetActive(false);
        Tips.transform.GetChild(0).GetComponent<Button>().interactable = true;
        // isFirst reopens the turntable through UIManager once, then clears itself.
        if (isFirst)
        {
            isFirst = false;
            UIManager.instance.OnClick_TrunTable();
        }
    }


}
