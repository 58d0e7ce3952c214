/*
 * Plays UI sound effects through one shared AudioSource: each method sets that source's volume and
 * clip and then calls Play, so a new sound cuts off the one already playing. Callers reach it
 * through the static instance, which is assigned in Start and is null until then.
 */
using UnityEngine;

public class SoundsManager : MonoBehaviour
{
    [SerializeField] private AudioSource UIAudio;
    public AudioClip Sounds_ButtonBuilt;
    public AudioClip OpenTurntable;
    public AudioClip StartTurntable;
    public AudioClip LoopTurntable;
    public AudioClip EndTurntable;
    public AudioClip OpenAvtar;
    public AudioClip ExitAvtar;
    public AudioClip OnLine;
    public AudioClip OpBackage;

    public static SoundsManager instance;
    private void Start()
    {
        instance = this;
    }
    //操作音效
    public void Built_PlayBuilt()
    {
        // Volume is set on every call because the source is shared; otherwise each sound would
        // inherit the level left by the previous caller.
        UIAudio.volume = 0.5f;
        UIAudio.clip = Sounds_ButtonBuilt;
        UIAudio.Play();
    }
    //转盘功能 开启转盘
    public void Turntable_OpenTurn()
    {
        UIAudio.volume = 0.1f;
        UIAudio.clip = OpenTurntable;
        UIAudio.Play();
    }
    //开始转动
    public void Turntable_Start()
    {
    }
    //循环
    public void Turntable_Loop()
    {
    }
    //退出转盘界面
    public void Turntable_Exit()
    {
    }
    //服饰Avta //开启界面
    public void Avtar_OpenAvta()
    {
        UIAudio.volume = 0.2f;
        UIAudio.clip = OpenAvtar;
        UIAudio.Play();
    }
    //退出界面
    public void Avtar_ExitAvta()
    {
        UIAudio.volume = 0.1f;
        UIAudio.clip = ExitAvtar;
        UIAudio.Play();
    }
    //上线祝酒声
    public void OnLine_reciv()
    {
        UIAudio.volume = 0.2f;
        UIAudio.clip = OnLine;
        UIAudio.Play();
    }
    //开启背包
    public void Backage_open()
    {
        UIAudio.volume = 0.2f;
        UIAudio.clip = OpBackage;
        UIAudio.Play();
    }
}
