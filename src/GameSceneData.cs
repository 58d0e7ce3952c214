/// <summary>
/// 게임 장면 정보
/// </summary>
[System.Serializable]
public struct GameSceneData
{
    /// <summary>
    /// 참가비
    /// </summary>
    public int money;

    /// <summary>
    /// 경험치
    /// </summary>
    public int experience;

    /// <summary>
    /// 제한 시간
    /// </summary>
    public int time;

    /// <summary>
    /// 목표 점수
    /// </summary>
    public int score;
}
