using System.Collections.Generic;
using System.Text.Json.Serialization;
using GameModPatcher.Models.Enums;

namespace GameModPatcher.Models;

/// <summary>
/// 패치 데이터의 메타데이터. 패치 패키징 도구가 생성하고, 패처 도구가 읽습니다.
/// </summary>
public class PatchMetadata
{
    /// <summary>
    /// 게임 이름 (표시용)
    /// </summary>
    [JsonPropertyName("gameName")]
    public string GameName { get; set; } = string.Empty;

    /// <summary>
    /// 오버라이드 대상 exe 파일의 상대 경로 (게임 폴더 루트 기준)
    /// 예: "Sonic Adventure DX.exe", "game2.exe" (Run Anywhere 패턴 시)
    /// </summary>
    [JsonPropertyName("targetExeRelativePath")]
    public string TargetExeRelativePath { get; set; } = string.Empty;

    /// <summary>
    /// 오버라이드 대상 exe 파일의 SHA256 해시 (대소문자 무시 비교)
    /// </summary>
    [JsonPropertyName("targetExeHash")]
    public string TargetExeHash { get; set; } = string.Empty;

    /// <summary>
    /// 게임 원본 정보 유형
    /// </summary>
    [JsonPropertyName("gameType")]
    public GameSourceType GameType { get; set; }

    /// <summary>
    /// Steam App ID (게임 원본이 Steam일 경우)
    /// </summary>
    [JsonPropertyName("steamAppId")]
    public int? SteamAppId { get; set; }

    /// <summary>
    /// 커스텀 경로 (환경 변수 형식 지원, 예: "%APPDATA%\SEGA\SONIC ADVENTURE DX")
    /// </summary>
    [JsonPropertyName("customGamePath")]
    public string? CustomGamePath { get; set; }

    /// <summary>
    /// 대상 폴더 상대 경로 (Zip 루트 기준)
    /// 예: ["data", "resource/gd_PC"]
    /// </summary>
    [JsonPropertyName("targetFolders")]
    public List<string> TargetFolders { get; set; } = new();

    /// <summary>
    /// 삭제 예외 파일 및 폴더 상대 경로
    /// </summary>
    [JsonPropertyName("exceptions")]
    public List<string> Exceptions { get; set; } = new();

    /// <summary>
    /// 패치에 포함된 파일 목록
    /// </summary>
    [JsonPropertyName("files")]
    public List<PatchFileEntry> Files { get; set; } = new();
}

/// <summary>
/// 패치에 포함된 단일 파일 항목 (Zip 내 위치 및 원본 위치)
/// </summary>
public class PatchFileEntry
{
    /// <summary>
    /// Zip 내 파일의 상대 경로 (Zip 루트 기준)
    /// </summary>
    [JsonPropertyName("relativePath")]
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    /// Zip 파일 내 오프셋 (바이트 단위)
    /// </summary>
    [JsonPropertyName("compressedOffset")]
    public long CompressedOffset { get; set; }

    /// <summary>
    /// Zip 내 파일 압축 크기
    /// </summary>
    [JsonPropertyName("compressedSize")]
    public long CompressedSize { get; set; }

    /// <summary>
    /// 원본 파일 크기
    /// </summary>
    [JsonPropertyName("originalSize")]
    public long OriginalSize { get; set; }
}
