namespace GameModPatcher.ViewModels;

/// <summary>
/// 패처 FSM 상태
/// </summary>
public enum PatcherState
{
    /// <summary>
    /// 초기 상태 - 로딩 중
    /// </summary>
    Loading,

    /// <summary>
    /// 패치 데이터 없음 → 에러 화면
    /// </summary>
    NoPatchData,

    /// <summary>
    /// 게임 위치 사용자 선택 필요
    /// </summary>
    GameLocation,

    /// <summary>
    /// 해시 불일치 경고
    /// </summary>
    HashWarning,

    /// <summary>
    /// 패치 적용 중
    /// </summary>
    Patching,

    /// <summary>
    /// 패치 성공
    /// </summary>
    Success,

    /// <summary>
    /// 패치 실패
    /// </summary>
    Failed
}
