/*
 * Builds test fixtures on disk: unique temp folders, game files whose content is their own
 * relative path, in-memory zips whose entries hold their own names, patchdata.bin files, and a
 * Steam install layout. Both WritePatchData overloads end in one writer, so a test can either
 * serialize real metadata or hand-craft the head and tail.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GameModPatcher.Models;
using GameModPatcher.Models.Enums;

namespace GameModPatcher.Tests;

/// <summary>
/// 테스트용 게임 폴더, zip, patchdata.bin을 임시 폴더에 만듭니다. 만든 파일은 상대 경로를 내용으로 담습니다.
/// </summary>
internal static class TestPatch
{
    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "GameModPatcherTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void WriteFiles(string folder, params string[] relativePaths)
    {
        foreach (string relativePath in relativePaths)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Writing the relative path as content lets Metadata precompute the hash of game.exe,
            // and lets tests compare a copied file with its own name.
            File.WriteAllText(path, relativePath);
        }
    }

    public static byte[] Zip(params string[] entries)
    {
        using var stream = new MemoryStream();
        // The archive is disposed at the end of this block, so the zip's central directory is in
        // the stream before ToArray reads it.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (string entry in entries)
            {
                using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
                writer.Write(entry);
            }
        }
        return stream.ToArray();
    }

    /// <summary>
    /// 시작 마커, 메타데이터 JSON, \r\n\r\n, zip, 끝 마커 순서로 patchdata.bin을 씁니다.
    /// </summary>
    public static string WritePatchData(PatchMetadata metadata, byte[] zip)
        => WritePatchData("PATCHDATA_START!" + JsonSerializer.Serialize(metadata) + "\r\n\r\n", zip, "PATCHDATA_END!!!");

    public static string WritePatchData(string head, byte[] zip, string tail)
    {
        string path = Path.Combine(NewFolder(), "patchdata.bin");
        // Head and tail are encoded as UTF-8, with the zip bytes placed raw between them.
        File.WriteAllBytes(path, [.. Encoding.UTF8.GetBytes(head), .. zip, .. Encoding.UTF8.GetBytes(tail)]);
        return path;
    }

    /// <summary>
    /// gameFolder에서 찾는 패치: WriteFiles로 만든 game.exe의 해시, data 폴더를 비우되 data/keep.ini는 남기고,
    /// zip의 data/new.txt를 복사합니다.
    /// </summary>
    public static PatchMetadata Metadata(string gameFolder) => new()
    {
        GameName = "테스트 게임",
        GameType = GameSourceType.Custom,
        CustomGamePath = gameFolder,
        TargetExeRelativePath = "game.exe",
        TargetExeHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("game.exe"))),
        TargetFolders = { "data" },
        Exceptions = { "data/keep.ini" },
        Files = { new PatchFileEntry { RelativePath = "data/new.txt" } }
    };

    /// <summary>
    /// 레지스트리 대체 구현(STUB_REGISTRY)에 Steam을 등록하고, libraryfolders.vdf가 가리키는 두 번째
    /// 라이브러리에 appId 게임의 manifest와 폴더를 둡니다.
    /// </summary>
    public static (string steamFolder, string gameFolder) InstallSteamGame(int appId)
    {
        string root = NewFolder();
        string steamFolder = Path.Combine(root, "Steam");
        string library = Path.Combine(root, "Library");
        // The key is a folder path under root/registry. Its InstallPath value is a file inside
        // that folder whose text is the Steam folder.
        string key = Path.Combine(root, "registry", "HKEY_LOCAL_MACHINE", "SOFTWARE", "Valve", "Steam");
        Directory.CreateDirectory(key);
        File.WriteAllText(Path.Combine(key, "InstallPath"), steamFolder);
        // Setting this process-wide variable makes Registry.LocalMachine resolve into this root.
        // It is why tests that call this share a collection.
        Environment.SetEnvironmentVariable("STUB_REGISTRY", Path.Combine(root, "registry"));

        Directory.CreateDirectory(Path.Combine(steamFolder, "steamapps"));
        // The vdf lists only the Library folder, so the game lives in a library other than the
        // Steam folder.
        File.WriteAllText(Path.Combine(steamFolder, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{library}\"\n\t}}\n}}\n");

        string gameFolder = Path.Combine(library, "steamapps", "common", "Test Game");
        Directory.CreateDirectory(gameFolder);
        // The installdir names the folder under steamapps/common that the locator should return.
        File.WriteAllText(Path.Combine(library, "steamapps", $"appmanifest_{appId}.acf"),
            "\"AppState\"\n{\n\t\"installdir\"\t\t\"Test Game\"\n}\n");
        return (steamFolder, gameFolder);
    }
}
