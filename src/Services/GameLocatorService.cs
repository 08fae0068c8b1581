/*
 * Resolves a patch's game folder on disk from its metadata. For Steam games it reads the Steam
 * install path from the registry and collects the library folders listed in libraryfolders.vdf. It
 * then checks each library for the app's manifest to learn the install directory name. The other
 * source types expand a stored path containing environment tokens and accept it when that
 * directory exists. Missing or unreadable data makes a lookup return null rather than throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using GameModPatcher.Models;
using GameModPatcher.Models.Enums;
using Microsoft.Win32;

namespace GameModPatcher.Services;

/// <summary>
/// 다양한 저장 경로에서 게임 폴더를 자동으로 찾는 서비스
/// </summary>
public class GameLocatorService
{
    /// <summary>
    /// 패치 메타데이터를 기반으로 게임 폴더 경로를 찾습니다.
    /// </summary>
    public string? LocateGameFolder(PatchMetadata metadata)
    {
        // AppData, UserProfile and Custom all take the same path-expansion route, only Steam uses
        // the app id, and a value outside the enum yields null.
        return metadata.GameType switch
        {
            GameSourceType.Steam => LocateSteamGame(metadata.SteamAppId),
            GameSourceType.AppData => ExpandAndVerifyPath(metadata.CustomGamePath, metadata.TargetExeRelativePath),
            GameSourceType.UserProfile => ExpandAndVerifyPath(metadata.CustomGamePath, metadata.TargetExeRelativePath),
            GameSourceType.Custom => ExpandAndVerifyPath(metadata.CustomGamePath, metadata.TargetExeRelativePath),
            _ => null
        };
    }

    private string? LocateSteamGame(int? appId)
    {
        if (appId == null)
            return null;

        // Any exception from the registry, file reads or regex ends the search with null instead
        // of reaching the caller.
        try
        {
            // Steam 설치 경로 찾기
            string? steamPath = GetSteamPath();
            if (string.IsNullOrEmpty(steamPath))
                return null;

            // libraryfolders.vdf에서 라이브러리 목록 읽기
            var libraryFolders = GetSteamLibraryFolders(steamPath);

            // 각 라이브러리에서 appmanifest 파일 확인
            foreach (var folder in libraryFolders)
            {
                // A library holds the app when steamapps/appmanifest_<appId>.acf exists there,
                // e.g. appmanifest_12345.acf for id 12345.
                string manifestPath = Path.Combine(folder, "steamapps", $"appmanifest_{appId}.acf");
                if (File.Exists(manifestPath))
                {
                    // manifest에서 installdir 읽기
                    string? installDir = ParseInstallDir(manifestPath);
                    if (!string.IsNullOrEmpty(installDir))
                    {
                        // A manifest whose folder under steamapps/common is absent is skipped, so
                        // the first library with both a manifest and a folder wins.
                        string gamePath = Path.Combine(folder, "steamapps", "common", installDir);
                        if (Directory.Exists(gamePath))
                            return gamePath;
                    }
                }
            }
        }
        catch
        {
            // 오류 발생 시 null 반환
        }

        return null;
    }

    private string? GetSteamPath()
    {
        // 레지스트리에서 Steam 설치 경로 읽기
        try
        {
            // The WOW6432Node key is tried first and the native key only when that one is absent;
            // a missing or non-string InstallPath gives null.
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam")
                         ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Valve\Steam");

            return key?.GetValue("InstallPath") as string;
        }
        catch
        {
            return null;
        }
    }

    private List<string> GetSteamLibraryFolders(string steamPath)
    {
        // The Steam install folder is always the first entry, so the list is never empty even when
        // the VDF is missing or fails to parse.
        var folders = new List<string> { steamPath };

        string libraryVdfPath = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
        if (!File.Exists(libraryVdfPath))
            return folders;

        try
        {
            // Lines are matched one at a time and only those holding the quoted key "path" are
            // examined, so the nested VDF structure is never parsed.
            string[] lines = File.ReadAllText(libraryVdfPath).Split('\n');
            foreach (string line in lines)
            {
                if (line.Contains("\"path\""))
                {
                    Match match = Regex.Match(line, @"""path""\s+""([^""]+)""");
                    if (match.Success)
                    {
                        // VDF doubles backslashes, so D:\\SteamLibrary becomes D:\SteamLibrary;
                        // folders that don't exist or are already listed (case-sensitive
                        // comparison) are skipped.
                        string path = match.Groups[1].Value.Replace(@"\\", @"\");
                        if (Directory.Exists(path) && !folders.Contains(path))
                            folders.Add(path);
                    }
                }
            }
        }
        catch
        {
            // VDF 파싱 오류 시 기본 Steam 경로만 반환
        }

        return folders;
    }

    private string? ParseInstallDir(string manifestPath)
    {
        try
        {
            string content = File.ReadAllText(manifestPath);
            // Only the first "installdir" pair in the manifest is used; a missing key or read
            // error gives null.
            Match match = Regex.Match(content, @"""installdir""\s+""([^""]+)""");
            return match.Success ? match.Groups[1].Value : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null or empty input, or an expansion that ends up empty, gives null; otherwise the expanded
    /// path is returned only if that directory exists.
    /// </summary>
    private string? ExpandAndVerifyPath(string? envPath, string exeRelativePath)
    {
        if (string.IsNullOrEmpty(envPath))
            return null;

        string expandedPath = ExpandEnvironmentPath(envPath);

        if (string.IsNullOrEmpty(expandedPath))
            return null;

        // 폴더 존재 여부만 확인한다.
        if (Directory.Exists(expandedPath))
            return expandedPath;

        return null;
    }

    /// <summary>
    /// 다양한 환경 변수 형식을 처리합니다.
    /// 예: %APPDATA% → C:\Users\Username\AppData\Roaming
    /// </summary>
    public string ExpandEnvironmentPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;

        // Windows 환경 변수 형식 확장 (%VAR%)
        string result = path;

        // 특수 폴더 처리
        var specialFolders = new Dictionary<string, string>
        {
            { "%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) },
            { "%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
            { "%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) },
            { "%DOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) },
            { "%PROGRAMFILES%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) },
            { "%PROGRAMFILES(X86)%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) }
        };

        // Replacement ignores case, so %appdata% works too; these tokens map to GetFolderPath
        // results, and any remaining %VAR% forms go to ExpandEnvironmentVariables, which leaves
        // unknown names unchanged.
        foreach (var (key, value) in specialFolders)
        {
            result = result.Replace(key, value, StringComparison.OrdinalIgnoreCase);
        }

        // Windows 표준 환경 변수 확장
        result = Environment.ExpandEnvironmentVariables(result);

        return result;
    }
}
