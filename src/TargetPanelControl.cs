/*
 * Shows the task list: it fetches tasks through a GameUserData coroutine and builds one targetItem
 * per task under Group, labelled by task type with progress and rewards. The static isStart flag
 * limits the automatic fetch to the first Start in the running app, across every instance and
 * scene load. Later refreshes come from OnClick_Target, which also raises the Loading overlay that
 * InitTargetList clears. Both exit handlers destroy the built items and hide the panel; only the
 * first plays the button sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TargetPanelControl : MonoBehaviour
{
    [SerializeField] private GameObject targetItem;
    [SerializeField] private Transform Group;
    [SerializeField] private GameObject TargetPanel;
    public GameObject Loading;

    private static bool isStart = true;
    private void Start()
    {
        if (isStart)
        {
            isStart = false;
            StartCoroutine(GameUserData.instance.GetTasks(InitTargetList));
        }
    }

    public void OnClick_Target()
    {
        Loading.SetActive(true);
        StartCoroutine(GameUserData.instance.GetTasks(InitTargetList));
    }

    #region 退出界面
    public void OnClick_ExitTargetPanel()
    {
        SoundsManager.instance.Built_PlayBuilt();
        DestroyItem();
        TargetPanel.SetActive(false);
    }

    public void OnClick_ExitTargetPanelScene()
    {
        DestroyItem();
        TargetPanel.SetActive(false);
    }
    #endregion

    #region 刷新ItemTargetPanel
    private void InitTargetList(GameUserData.Task[] task)
    {
        // Old items are cleared first, so repeated fetches don't stack duplicate rows.
        DestroyItem();
        string normalShoot = "累计进球";
        string rebound = "打板进球";
        string net = "空心进球";
        for (int i = 0; i < task.Length; i++)
        {
            GameObject item = Instantiate(targetItem);
            item.transform.SetParent(Group);
            item.transform.localScale = new Vector2(1, 1);
            var id = task[i].id;
            // Any type other than Normal or Rebound is given the third label.
            if (task[i].type == GameUserData.TaskType.Normal)
            {
                ReadTargetList(id, task, i, item, normalShoot);
            }
            else if (task[i].type == GameUserData.TaskType.Rebound)
            {
                ReadTargetList(id, task, i, item, rebound);
            }
            else
            {
                ReadTargetList(id, task, i, item, net);
            }
        }
        Loading.SetActive(false);
    }
    private void ReadTargetList(int id, GameUserData.Task[] task, int i, GameObject item, string name)
    {
        // The FinishBtn receives the array position i, not the task's id, as its targetId.
        item.transform.GetChild(3).GetComponent<FinishBtn>().targetId = i;
        item.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = name;
        // Child 2 of the finish button is hidden only when the progress count exactly equals the
        // target count. Example: 5 of 5 hides it, 4 of 5 shows it.
        if(GameUserData.instance.GetTaskCount(id) == task[i].count)
        {
            item.transform.GetChild(3).GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            item.transform.GetChild(3).GetChild(2).gameObject.SetActive(true);
        }
        item.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = "奖励: " + task[i].money
            + "钞票 " + task[i].gold + "金条";
        // The progress line is the label followed by current/target in parentheses, for example
        // 3/5.
        item.transform.GetChild(2).GetComponent<Text>().text = name + "("+ GameUserData.instance.GetTaskCount(id) +"/"
                                                                  + task[i].count + ")";
    }

    private void DestroyItem()
    {
        if (Group.childCount > 0)
        {
            for (int i = 0; i < Group.childCount; i++)
            {
                Destroy(Group.GetChild(i).gameObject);
            }
        }
        else
        {
            return;
        }
    }
    #endregion
}
