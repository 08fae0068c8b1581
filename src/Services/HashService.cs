/*
 * Computes a file's SHA-256 as lowercase hex by streaming it in 80 KB chunks while reporting
 * percentage progress, and checks a file against an expected hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace GameModPatcher.Services;

/// <summary>
/// 파일의 SHA256 해시를 계산하는 서비스
/// </summary>
public class HashService
{
    /// <summary>
    /// 파일의 SHA256 해시를 비동기적으로 계산합니다.
    /// </summary>
    public async Task<string> ComputeHashAsync(string filePath, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        using var sha256 = SHA256.Create();
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.SequentialScan | FileOptions.Asynchronous);

        long totalBytes = stream.Length;
        long bytesRead = 0;
        byte[] buffer = new byte[81920]; // 80KB 버퍼

        int read;
        // Each chunk feeds the incremental hash; for a 200,000-byte file the first chunk reports
        // 81920/200000*100 = 40.96. An empty file never enters the loop, so no progress is
        // reported and the empty-input hash results.
        while ((read = await stream.ReadAsync(buffer, cancellationToken)) > 0)
        {
            sha256.TransformBlock(buffer, 0, read, null, 0);
            bytesRead += read;

            if (progress != null)
            {
                double percentage = (double)bytesRead / totalBytes * 100;
                progress.Report(percentage);
            }
        }

        sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return Convert.ToHexString(sha256.Hash!).ToLowerInvariant();
    }

    /// <summary>
    /// 파일의 해시를 계산하고 주어진 해시와 비교합니다.
    /// </summary>
    public bool VerifyHash(string filePath, string expectedHash)
    {
        try
        {
            // Blocks on the async method; any exception, such as a missing or locked file, yields
            // false, and the case-insensitive comparison lets uppercase expected hashes match.
            string actualHash = ComputeHashAsync(filePath).GetAwaiter().GetResult();
            return string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
}
