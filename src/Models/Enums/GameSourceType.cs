namespace GameModPatcher.Models.Enums;

/// <summary>
/// 게임 원본 정보 유형
/// </summary>
public enum GameSourceType
{
    /// <summary>
    /// Steam 게임 (Valve 게임 프로젝트)
    /// </summary>
    Steam,

    /// <summary>
    /// 로컬 AppData 폴더 (%APPDATA%, %LOCALAPPDATA%)
    /// </summary>
    AppData,

    /// <summary>
    /// Documents, Pictures 등 사용자 프로필 폴더
    /// </summary>
    UserProfile,

    /// <summary>
    /// 커스텀 전체 경로
    /// </summary>
    Custom
}
