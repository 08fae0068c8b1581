/*
 * Exercises PatchApplierService directly with hand-built metadata. Excepted paths inside a target
 * folder must survive whatever their letter case or separator, folders left empty must be removed,
 * and nothing outside the game folder may be deleted or written.
 */
using System.IO;
using System.Threading.Tasks;
using GameModPatcher.Models;
using GameModPatcher.Services;
using Xunit;

namespace GameModPatcher.Tests;

public class PatchApplierServiceTests
{
    private readonly PatchApplierService _applier = new();

    [Fact]
    public async Task ApplyPatchAsync_KeepsExceptionsInAnyCaseAndSeparatorAndRemovesEmptiedFolders()
    {
        string game = TestPatch.NewFolder();
        TestPatch.WriteFiles(game, "data/keep.ini", "data/saves/slot1.sav", "data/sub/deep.ini", "data/old/old.txt");
        Directory.CreateDirectory(Path.Combine(game, "data/saves/empty"));
        // There are three exception forms: a file in mixed case, a whole folder, and backslash
        // separators. data/old matches none of them, so its file goes and then its emptied folder
        // too. data/saves/empty survives because it lies under an excepted folder.
        var metadata = new PatchMetadata { TargetFolders = { "data" }, Exceptions = { "DATA/Keep.ini", "Data/SAVES", "data\\sub\\deep.ini" } };

        await _applier.ApplyPatchAsync(game, metadata, TestPatch.Zip("data/new.txt"));

        Assert.True(File.Exists(Path.Combine(game, "data/keep.ini")));
        Assert.True(File.Exists(Path.Combine(game, "data/saves/slot1.sav")));
        Assert.True(Directory.Exists(Path.Combine(game, "data/saves/empty")));
        Assert.True(File.Exists(Path.Combine(game, "data/sub/deep.ini")));
        Assert.False(Directory.Exists(Path.Combine(game, "data/old")));
    }

    [Fact]
    public async Task ApplyPatchAsync_TouchesNothingOutsideTheGameFolder()
    {
        string root = TestPatch.NewFolder();
        string game = Path.Combine(root, "game");
        // The game folder sits inside root, so "../outside" from the game folder is a real sibling
        // folder with a file in it.
        TestPatch.WriteFiles(root, "outside/file.txt", "game/game.exe");
        // "../patch.zip" names the patch's own temp zip beside the extract folder: a real file
        // that the path checks alone keep from being copied beside the game folder.
        var metadata = new PatchMetadata
        {
            TargetFolders = { "../outside" },
            Files = { new PatchFileEntry { RelativePath = "../patch.zip" } }
        };

        await _applier.ApplyPatchAsync(game, metadata, TestPatch.Zip("data/new.txt"));

        Assert.True(File.Exists(Path.Combine(root, "outside/file.txt")));
        Assert.False(File.Exists(Path.Combine(root, "patch.zip")));
    }
}
