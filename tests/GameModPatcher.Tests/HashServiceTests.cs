/*
 * Checks HashService on a three-byte file. ComputeHashAsync must answer lowercase hex, and
 * VerifyHash must compare regardless of case and return false for a missing file.
 */
using System.IO;
using System.Threading.Tasks;
using GameModPatcher.Services;
using Xunit;

namespace GameModPatcher.Tests;

public class HashServiceTests
{
    private readonly HashService _hashService = new();

    [Fact]
    public async Task ComputeHashAsync_AnswersLowercaseHex()
    {
        string file = Path.Combine(TestPatch.NewFolder(), "abc.txt");
        File.WriteAllText(file, "abc");

        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", await _hashService.ComputeHashAsync(file));
    }

    [Fact]
    public void VerifyHash_IgnoresCaseAndFailsForMissingFile()
    {
        string file = Path.Combine(TestPatch.NewFolder(), "abc.txt");
        File.WriteAllText(file, "abc");

        Assert.True(_hashService.VerifyHash(file, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD"));
        // Appending ".missing" names a file that was never written, while the hash itself matches,
        // so only the missing file can make this false.
        Assert.False(_hashService.VerifyHash(file + ".missing", "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD"));
    }
}
