/// <summary>
/// 게임 로비
/// </summary>
public static class GameLobby
{
    /// <summary>
    /// 로비 메시지
    /// </summary>
    public enum Message
    {
        /// <summary>
        /// 게임 유형을 보내고 장면 목록을 받는다.
        /// </summary>
        Info = 155
    }
}
