/// <summary>
/// 게임 플레이어 이벤트 번호
/// </summary>
public enum EventCode
{
    /// <summary>
    /// 초기화
    /// </summary>
    Init = 4,

    /// <summary>
    /// 시작
    /// </summary>
    Start,

    /// <summary>
    /// 골
    /// </summary>
    Goal,

    /// <summary>
    /// 브레이크
    /// </summary>
    Break,

    /// <summary>
    /// 리셋
    /// </summary>
    Reset,

    /// <summary>
    /// 공을 잡는다.
    /// </summary>
    Hold,

    /// <summary>
    /// 슛
    /// </summary>
    Shoot,

    /// <summary>
    /// 점프
    /// </summary>
    Jump,

    /// <summary>
    /// 앉기
    /// </summary>
    Squat,

    /// <summary>
    /// 왼쪽으로 이동
    /// </summary>
    MoveLeft,

    /// <summary>
    /// 오른쪽으로 이동
    /// </summary>
    MoveRight,

    /// <summary>
    /// 왼쪽으로 회전
    /// </summary>
    TurnLeft,

    /// <summary>
    /// 오른쪽으로 회전
    /// </summary>
    TurnRight,

    /// <summary>
    /// 게임 종료
    /// </summary>
    Finish
}
