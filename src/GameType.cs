/// <summary>
/// 게임 플레이 유형
/// </summary>
public enum GameType
{
    /// <summary>
    /// 도전 모드
    /// </summary>
    Challenge,

    /// <summary>
    /// 토너먼트 모드
    /// </summary>
    Tournament
}
