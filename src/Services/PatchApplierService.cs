/*
 * Applies a patch in three ordered stages. The zip bytes are written to a unique temp folder and
 * extracted. Each listed target folder in the game is then emptied except for exception paths.
 * Finally, each file listed in the metadata is copied from the extraction into the game folder,
 * overwriting what is there. Because deletion comes before copying, files in target folders that
 * the patch does not ship are removed. Paths resolving outside the extraction or game folder are
 * skipped, and the temp folder is removed on every outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GameModPatcher.Models;

namespace GameModPatcher.Services;

/// <summary>
/// 패치를 적용하는 서비스
/// </summary>
public class PatchApplierService
{
    /// <summary>
    /// 패치 파일을 압축 해제하여 게임 폴더에 적용합니다.
    /// </summary>
    public async Task ApplyPatchAsync(
        string gameFolderPath,
        PatchMetadata metadata,
        byte[] zipData,
        IProgress<(string status, double progress)>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // A fresh GUID per call keeps separate runs from sharing a temp folder.
        string tempFolder = Path.Combine(Path.GetTempPath(), $"GameModPatch_{Guid.NewGuid():N}");
        Directory.CreateDirectory(tempFolder);

        try
        {
            // 1. Zip 데이터를 임시 파일로 추출
            progress?.Report(("패치 파일 추출 중...", 5));

            string zipPath = Path.Combine(tempFolder, "patch.zip");
            await File.WriteAllBytesAsync(zipPath, zipData, cancellationToken);

            string extractPath = Path.Combine(tempFolder, "extracted");
            ZipFile.ExtractToDirectory(zipPath, extractPath);

            // 2. 대상 폴더 준비 (기존 폴더 내용 삭제, 예외 파일 제외)
            progress?.Report(("대상 폴더 준비 중...", 20));

            // Exception entries may use either separator; they are compared with '/' throughout.
            HashSet<string> exceptionsSet = metadata.Exceptions.Select(e => e.Replace('\\', '/')).ToHashSet(StringComparer.OrdinalIgnoreCase);
            int totalFiles = metadata.Files.Count;
            int processedFiles = 0;

            foreach (var targetFolder in metadata.TargetFolders)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string fullTargetPath = Path.Combine(gameFolderPath, targetFolder);

                // Skips entries such as "../other" that resolve outside the game folder; an entry
                // resolving to the game folder itself counts as inside.
                if (!IsWithinFolder(gameFolderPath, fullTargetPath))
                    continue;

                if (Directory.Exists(fullTargetPath))
                {
                    await DeleteFolderContentsAsync(fullTargetPath, gameFolderPath, exceptionsSet, cancellationToken);
                }
            }

            // 3. 파일 복사
            progress?.Report(("패치 파일 복사 중...", 40));

            foreach (var file in metadata.Files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string sourcePath = Path.Combine(extractPath, file.RelativePath);
                string targetPath = Path.Combine(gameFolderPath, file.RelativePath);

                // Files that fail either containment check or are absent from the extraction are
                // skipped silently but still counted toward progress.
                if (IsWithinFolder(extractPath, sourcePath) &&
                    IsWithinFolder(gameFolderPath, targetPath) &&
                    File.Exists(sourcePath))
                {
                    // 대상 디렉토리 생성
                    string? targetDir = Path.GetDirectoryName(targetPath);
                    if (!string.IsNullOrEmpty(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    // 파일 복사 (덮어쓰기)
                    await CopyFileAsync(sourcePath, targetPath, cancellationToken);
                }

                processedFiles++;
                // Copying spans 40 to 95 percent: with 10 files, the 4th gives 40 + 4*55/10 = 62.
                // Math.Max keeps the divisor at least 1.
                double fileProgress = 40 + (processedFiles * 55.0 / Math.Max(totalFiles, 1));
                progress?.Report(($"복사 중: {Path.GetFileName(file.RelativePath)}", fileProgress));
            }

            progress?.Report(("패치 적용 완료!", 100));
        }
        finally
        {
            // 임시 폴더 정리
            try
            {
                // Runs after success, failure or cancellation; a deletion error is swallowed so it
                // never replaces the original exception.
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
            catch { /* 임시 폴더 삭제 실패는 무시 */ }
        }
    }

    /// <summary>
    /// 폴더의 모든 파일을 삭제합니다 (폴더 자체는 유지).
    /// 예외 목록에 있는 파일은 제외합니다.
    /// </summary>
    private async Task DeleteFolderContentsAsync(string folderPath, string gameFolderRoot, HashSet<string> exceptions, CancellationToken cancellationToken)
    {
        foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Paths are made relative to the game root, not the target folder, so exception
            // entries are written from the game root, e.g. data/save/slot1.dat.
            string relativePath = Path.GetRelativePath(gameFolderRoot, file);

            // 예외 목록 체크 (대소문자 무시)
            if (IsException(relativePath, exceptions))
                continue;

            try
            {
                // A read-only file throws UnauthorizedAccessException; its attributes are then
                // cleared and the delete retried once, and a second failure propagates.
                File.Delete(file);
            }
            catch (UnauthorizedAccessException)
            {
                // 읽기 전용 파일 처리
                var fileInfo = new FileInfo(file);
                fileInfo.Attributes = FileAttributes.Normal;
                fileInfo.Delete();
            }
        }

        // 빈 폴더 정리 (예외 폴더는 제외)
        await Task.Run(() =>
        {
            // Sorting by path length, longest first, handles children before parents, so a parent
            // emptied in this pass is removed too; the target folder itself is not in the list and
            // stays.
            foreach (string dir in Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories)
                                            .OrderByDescending(d => d.Length))
            {
                string relativePath = Path.GetRelativePath(gameFolderRoot, dir);
                if (IsException(relativePath, exceptions))
                    continue;

                if (IsDirectoryEmpty(dir))
                {
                    try { Directory.Delete(dir); }
                    catch { /* 폴더 삭제 실패 무시 */ }
                }
            }
        }, cancellationToken);
    }

    private bool IsException(string relativePath, HashSet<string> exceptions)
    {
        // Both sides use '/', so a Windows relative path matches exception entries written with
        // either separator.
        relativePath = relativePath.Replace('\\', '/');
        if (exceptions.Contains(relativePath))
            return true;

        // 폴더 예외 체크 (예외 폴더 내부 파일은 제외)
        foreach (var exception in exceptions)
        {
            // The trailing separator makes exception data/save cover data/save/a.dat but not
            // data/saves.dat.
            if (relativePath.StartsWith(exception + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                relativePath.StartsWith(exception + Path.AltDirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsWithinFolder(string basePath, string candidatePath)
    {
        string root = Path.GetFullPath(basePath);
        string full = Path.GetFullPath(candidatePath);
        // GetFullPath resolves ".." segments first; a result that is rooted (another drive) or
        // starts with ".." lies outside, e.g. base C:\Game with C:\Game\..\Other gives ..\Other.
        string relative = Path.GetRelativePath(root, full);

        return !Path.IsPathRooted(relative) &&
               relative != ".." &&
               !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) &&
               !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }

    private bool IsDirectoryEmpty(string path)
    {
        return !Directory.EnumerateFileSystemEntries(path).Any();
    }

    private async Task CopyFileAsync(string source, string destination, CancellationToken cancellationToken)
    {
        using var sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.SequentialScan | FileOptions.Asynchronous);
        // FileMode.Create truncates an existing destination, and FileShare.None blocks other
        // access to it during the copy.
        using var destStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, 81920, FileOptions.SequentialScan | FileOptions.Asynchronous);
        await sourceStream.CopyToAsync(destStream, cancellationToken);
    }
}
