/*
 * Reads patchdata.bin beside the running executable and splits it into JSON metadata and zip
 * bytes. The payload sits between two 16-byte ASCII markers. The JSON object starts right after
 * the start marker and its end is found by matching braces. The zip runs from four bytes after the
 * JSON up to the end marker. A missing file, a missing marker or an incomplete JSON object gives
 * (null, null).
 */
using System;
using System.IO;
using System.Text;
using GameModPatcher.Models;
using System.Text.Json;

namespace GameModPatcher.Services;

/// <summary>
/// 실행 파일 옆의 패치 데이터 파일에서 패치 데이터를 추출하는 서비스.
/// 마커 기반으로 바이너리 데이터에서 JSON 메타데이터와 Zip 데이터를 분리합니다.
/// </summary>
public class PatchDataExtractor
{
    private const string StartMarker = "PATCHDATA_START!";
    private const string EndMarker = "PATCHDATA_END!!!";

    /// <summary>
    /// 패치 데이터 파일에서 메타데이터와 Zip 데이터를 추출합니다.
    /// </summary>
    /// <returns>(메타데이터, Zip 바이트 배열) 튜플. 패치 데이터가 없으면 (null, null)</returns>
    public (PatchMetadata? metadata, byte[]? patchZipData) ExtractPatchData()
    {
        // Throws InvalidOperationException when the process path or its directory can't be
        // determined, instead of returning (null, null).
        string exeDir = Path.GetDirectoryName(Environment.ProcessPath ?? throw new InvalidOperationException("Cannot determine executable path")) ?? throw new InvalidOperationException("Cannot determine executable directory");
        string patchDataPath = Path.Combine(exeDir, "patchdata.bin");

        return ExtractPatchData(patchDataPath);
    }

    /// <summary>
    /// 지정된 경로에서 패치 데이터를 추출합니다.
    /// </summary>
    public (PatchMetadata? metadata, byte[]? patchZipData) ExtractPatchData(string patchDataPath)
    {
        if (!File.Exists(patchDataPath))
        {
            return (null, null);
        }

        byte[] fileData = File.ReadAllBytes(patchDataPath);

        // 마커 위치 찾기
        byte[] startMarker = Encoding.UTF8.GetBytes(StartMarker);
        byte[] endMarker = Encoding.UTF8.GetBytes(EndMarker);

        int startIndex = FindPattern(fileData, startMarker);
        if (startIndex < 0)
        {
            return (null, null);
        }

        // The end marker is searched only from the start marker onward, so an earlier occurrence
        // of it is ignored.
        int endIndex = FindPattern(fileData, endMarker, startIndex);
        if (endIndex < 0)
        {
            return (null, null);
        }

        // JSON 데이터 추출
        int jsonContentStart = startIndex + startMarker.Length;

        // JSON 객체의 끝을 찾기 (중괄호 매칭)
        int braceCount = 0;
        int jsonEnd = jsonContentStart;
        bool inString = false;
        bool escapeNext = false;

        // Quotes and backslash escapes are tracked so braces inside strings don't count; for
        // {"a":"}"} the end lands after the final brace, the first one that brings depth back to
        // zero.
        for (int i = jsonContentStart; i < endIndex; i++)
        {
            char c = (char)fileData[i];

            if (escapeNext)
            {
                escapeNext = false;
                continue;
            }

            if (c == '\\' && inString)
            {
                escapeNext = true;
                continue;
            }

            if (c == '"')
            {
                inString = !inString;
                continue;
            }

            if (inString) continue;

            if (c == '{') braceCount++;
            else if (c == '}')
            {
                braceCount--;

                if (braceCount == 0)
                {
                    jsonEnd = i + 1;
                    break;
                }
            }
        }

        // With no balanced closing brace before the end marker, jsonEnd stays unchanged and the
        // result is (null, null).
        if (jsonEnd <= jsonContentStart)
        {
            return (null, null);
        }

        byte[] jsonData = fileData[jsonContentStart..jsonEnd];
        string jsonString = Encoding.UTF8.GetString(jsonData);
        // Malformed JSON makes the deserializer throw, and this method does not catch it.
        PatchMetadata? metadata = JsonSerializer.Deserialize<PatchMetadata>(jsonString);

        // Zip 데이터 추출
        int zipStart = jsonEnd + 4; // JSON 끝 + \r\n\r\n

        int zipLength = endIndex - zipStart;
        byte[]? zipData = null;

        // When no bytes lie between the JSON plus separator and the end marker, metadata is still
        // returned with null zip data.
        if (zipLength > 0)
        {
            zipData = new byte[zipLength];
            Array.Copy(fileData, zipStart, zipData, 0, zipLength);
        }

        return (metadata, zipData);
    }

    /// <summary>
    /// 바이트 배열에서 패턴을 찾습니다.
    /// </summary>
    private int FindPattern(byte[] data, byte[] pattern, int startFrom = 0)
    {
        // Scans byte by byte and returns the first match at or after startFrom, or -1; a pattern
        // longer than the remaining data never enters the loop.
        for (int i = startFrom; i <= data.Length - pattern.Length; i++)
        {
            bool match = true;
            for (int j = 0; j < pattern.Length; j++)
            {
                if (data[i + j] != pattern[j])
                {
                    match = false;
                    break;
                }
            }
            if (match)
                return i;
        }
        return -1;
    }
}
