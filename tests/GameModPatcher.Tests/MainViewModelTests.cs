/*
 * Drives MainViewModel end to end against temporary game folders and patchdata.bin files built by
 * TestPatch. Each test checks the state a path ends in: patched, no patch data, picker then hash
 * warning, failure on a bad zip, and a Steam game found without a picker. The class shares the
 * STUB_REGISTRY collection because the Steam test sets that process-wide variable.
 */
using System.IO;
using System.Threading.Tasks;
using GameModPatcher.Models.Enums;
using GameModPatcher.ViewModels;
using Xunit;

namespace GameModPatcher.Tests;

[Collection("STUB_REGISTRY")]
public class MainViewModelTests
{
    [Fact]
    public async Task FoundGameWithMatchingExe_IsPatched()
    {
        string game = TestPatch.NewFolder();
        TestPatch.WriteFiles(game, "game.exe", "data/old.txt", "data/keep.ini");
        // game.exe holds its own relative path, which is exactly what Metadata hashes, so the hash
        // check passes and StartAsync runs straight through to the patch.
        var viewModel = new MainViewModel(TestPatch.WritePatchData(TestPatch.Metadata(game), TestPatch.Zip("data/new.txt")));

        await viewModel.StartAsync();

        Assert.Equal(PatcherState.Success, viewModel.State);
        Assert.Equal("테스트 게임", viewModel.GameName);
        Assert.False(File.Exists(Path.Combine(game, "data/old.txt")));
        Assert.True(File.Exists(Path.Combine(game, "data/keep.ini")));
        Assert.Equal("data/new.txt", File.ReadAllText(Path.Combine(game, "data/new.txt")));
    }

    [Fact]
    public async Task NoPatchDataFile_ShowsNoPatchData()
    {
        var viewModel = new MainViewModel(Path.Combine(TestPatch.NewFolder(), "patchdata.bin"));

        await viewModel.StartAsync();

        Assert.Equal(PatcherState.NoPatchData, viewModel.State);
    }

    [Fact]
    public async Task GameNotFound_PickedFolderWithOtherExe_WarnsThenContinues()
    {
        string game = TestPatch.NewFolder();
        File.WriteAllText(Path.Combine(game, "game.exe"), "another version");
        // CustomGamePath names a folder that was never created, so the test expects the view model
        // to stop on GameLocation until a folder is picked.
        var metadata = TestPatch.Metadata(Path.Combine(game, "missing"));
        var viewModel = new MainViewModel(TestPatch.WritePatchData(metadata, TestPatch.Zip("data/new.txt")));

        await viewModel.StartAsync();
        Assert.Equal(PatcherState.GameLocation, viewModel.State);

        await viewModel.SelectGameFolderAsync(game);
        Assert.Equal(PatcherState.HashWarning, viewModel.State);
        Assert.Equal(Path.Combine(game, "game.exe"), viewModel.ExePath);

        // ChooseAnotherFolder only resets State. The same folder is then picked again, so the hash
        // check fails again before ContinueAnyway patches regardless.
        viewModel.ChooseAnotherFolderCommand.Execute(null);
        Assert.Equal(PatcherState.GameLocation, viewModel.State);

        await viewModel.SelectGameFolderAsync(game);
        await viewModel.ContinueAnywayCommand.ExecuteAsync(null);
        Assert.Equal(PatcherState.Success, viewModel.State);
        Assert.True(File.Exists(Path.Combine(game, "data/new.txt")));
    }

    [Fact]
    public async Task CorruptZip_FailsBeforeAnyGameFileIsDeleted()
    {
        string game = TestPatch.NewFolder();
        TestPatch.WriteFiles(game, "game.exe", "data/old.txt");
        // The metadata is valid but the zip bytes are not an archive. Patching is expected to
        // throw before anything in data is deleted, which the last assertion checks.
        var viewModel = new MainViewModel(TestPatch.WritePatchData(TestPatch.Metadata(game), "not a zip"u8.ToArray()));

        await viewModel.StartAsync();

        Assert.Equal(PatcherState.Failed, viewModel.State);
        Assert.NotEmpty(viewModel.ErrorMessage);
        Assert.True(File.Exists(Path.Combine(game, "data/old.txt")));
    }

    [Fact]
    public async Task SteamGameInSecondLibrary_IsPatchedWithoutPicker()
    {
        var (_, game) = TestPatch.InstallSteamGame(4242);
        TestPatch.WriteFiles(game, "game.exe");
        var metadata = TestPatch.Metadata(game);
        metadata.GameType = GameSourceType.Steam;
        metadata.SteamAppId = 4242;
        // With CustomGamePath cleared, the game folder can only be reached through the registry
        // folder and libraryfolders.vdf.
        metadata.CustomGamePath = null;
        var viewModel = new MainViewModel(TestPatch.WritePatchData(metadata, TestPatch.Zip("data/new.txt")));

        await viewModel.StartAsync();

        Assert.Equal(PatcherState.Success, viewModel.State);
        Assert.True(File.Exists(Path.Combine(game, "data/new.txt")));
    }
}
