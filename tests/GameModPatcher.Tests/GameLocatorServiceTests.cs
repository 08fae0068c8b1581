/*
 * Tests GameLocatorService path expansion and Steam lookup. The Steam test points registry reads
 * at folders through the process-wide STUB_REGISTRY variable, so this class shares an xUnit
 * collection with the other tests that set it, which keeps them from running in parallel.
 */
using System;
using System.IO;
using GameModPatcher.Models;
using GameModPatcher.Models.Enums;
using GameModPatcher.Services;
using Xunit;

namespace GameModPatcher.Tests;

[Collection("STUB_REGISTRY")]
public class GameLocatorServiceTests
{
    private readonly GameLocatorService _locator = new();

    [Fact]
    public void ExpandEnvironmentPath_ReplacesDocumentsInAnyCaseAndOrdinaryVariables()
    {
        Environment.SetEnvironmentVariable("GAMEMODPATCHER_TEST_DIR", "/games");

        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Saves",
            _locator.ExpandEnvironmentPath("%documents%/Saves"));
        Assert.Equal("/games/Test", _locator.ExpandEnvironmentPath("%GAMEMODPATCHER_TEST_DIR%/Test"));
    }

    [Fact]
    public void LocateGameFolder_SteamSkipsManifestWithoutInstallDir()
    {
        var (steamFolder, game) = TestPatch.InstallSteamGame(77);
        // Puts a manifest with no installdir in the Steam folder's own steamapps. The locator must
        // pass over it and still reach the second library's manifest.
        File.WriteAllText(Path.Combine(steamFolder, "steamapps", "appmanifest_77.acf"), "\"AppState\"\n{\n}\n");

        Assert.Equal(game, _locator.LocateGameFolder(new PatchMetadata { GameType = GameSourceType.Steam, SteamAppId = 77 }));
    }
}
