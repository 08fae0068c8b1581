/*
 * Checks how PatchDataExtractor splits patchdata.bin into metadata JSON and zip bytes when the
 * markers and the JSON are awkward.
 */
using GameModPatcher.Services;
using Xunit;

namespace GameModPatcher.Tests;

public class PatchDataExtractorTests
{
    private readonly PatchDataExtractor _extractor = new();

    [Fact]
    public void ExtractPatchData_ParsesBracesAndEscapedQuotesAfterAnEarlierEndMarker()
    {
        byte[] zip = TestPatch.Zip("data/new.txt");
        // An end marker comes before the start marker, and the game name holds braces and an
        // escaped quote. Extraction must start after PATCHDATA_START and find the real closing
        // brace.
        string path = TestPatch.WritePatchData(
            "PATCHDATA_END!!!PATCHDATA_START!{\"gameName\":\"{a\\\"}\",\"files\":[{\"relativePath\":\"x\"}]}\r\n\r\n",
            zip, "PATCHDATA_END!!!");

        var (metadata, zipData) = _extractor.ExtractPatchData(path);

        Assert.Equal("{a\"}", metadata!.GameName);
        Assert.Equal("x", metadata.Files[0].RelativePath);
        Assert.Equal(zip, zipData);
    }

    [Fact]
    public void ExtractPatchData_IsEmptyWithoutStartMarkerOrClosingBrace()
    {
        byte[] zip = "zip"u8.ToArray();

        // The first file lacks the start marker and the second lacks the closing brace. Both must
        // give the default (null, null) pair.
        Assert.Equal(default, _extractor.ExtractPatchData(TestPatch.WritePatchData("{\"gameName\":\"a\"}\r\n\r\n", zip, "PATCHDATA_END!!!")));
        Assert.Equal(default, _extractor.ExtractPatchData(TestPatch.WritePatchData("PATCHDATA_START!{\"gameName\":\"a\"\r\n\r\n", zip, "PATCHDATA_END!!!")));
    }
}
