using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GameModPatcher.Models;
using GameModPatcher.Services;

namespace GameModPatcher.ViewModels;

/// <summary>
/// 메인 창의 뷰모델. 서비스를 통해 패처 FSM 상태를 진행합니다.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    private readonly PatchDataExtractor _extractor = new();
    private readonly GameLocatorService _locator = new();
    private readonly HashService _hashService = new();
    private readonly PatchApplierService _applier = new();

    /// <summary>
    /// 패치 데이터 파일 경로. null이면 실행 파일 옆의 patchdata.bin을 읽습니다.
    /// </summary>
    private readonly string? _patchDataPath;

    private PatchMetadata? _metadata;
    private byte[]? _zipData;
    private string? _gameFolder;

    public MainViewModel(string? patchDataPath = null)
    {
        _patchDataPath = patchDataPath;
    }

    /// <summary>
    /// 현재 화면 상태
    /// </summary>
    [ObservableProperty]
    private PatcherState _state = PatcherState.Loading;

    /// <summary>
    /// 게임 이름 (패치 데이터를 읽은 뒤 표시)
    /// </summary>
    [ObservableProperty]
    private string _gameName = string.Empty;

    /// <summary>
    /// 해시를 확인한 exe 파일 경로
    /// </summary>
    [ObservableProperty]
    private string _exePath = string.Empty;

    /// <summary>
    /// 패치 진행 상태 메시지
    /// </summary>
    [ObservableProperty]
    private string _statusText = string.Empty;

    /// <summary>
    /// 패치 진행률 (0~100)
    /// </summary>
    [ObservableProperty]
    private double _progress;

    /// <summary>
    /// 패치 실패 시 오류 메시지
    /// </summary>
    [ObservableProperty]
    private string _errorMessage = string.Empty;

    /// <summary>
    /// 패치 데이터를 읽고 게임 폴더를 찾아 패치를 진행합니다.
    /// </summary>
    public async Task StartAsync()
    {
        var (metadata, zipData) = _patchDataPath == null
            ? _extractor.ExtractPatchData()
            : _extractor.ExtractPatchData(_patchDataPath);

        if (metadata == null || zipData == null)
        {
            State = PatcherState.NoPatchData;
            return;
        }

        _metadata = metadata;
        _zipData = zipData;
        GameName = metadata.GameName;

        string? gameFolder = _locator.LocateGameFolder(metadata);
        if (gameFolder == null)
            State = PatcherState.GameLocation;
        else
            await SelectGameFolderAsync(gameFolder);
    }

    /// <summary>
    /// 게임 폴더의 exe 해시를 확인하고, 일치하면 패치를 적용합니다. 불일치하면 경고 화면으로 갑니다.
    /// </summary>
    public async Task SelectGameFolderAsync(string gameFolder)
    {
        _gameFolder = gameFolder;
        ExePath = Path.Combine(gameFolder, _metadata!.TargetExeRelativePath);
        State = PatcherState.Loading;

        // 큰 exe도 UI를 멈추지 않도록 해시는 UI 스레드 밖에서 계산합니다.
        string expectedHash = _metadata.TargetExeHash;
        bool hashMatches = await Task.Run(() => _hashService.VerifyHash(ExePath, expectedHash));

        if (hashMatches)
            await ApplyPatchAsync();
        else
            State = PatcherState.HashWarning;
    }

    /// <summary>
    /// 해시 불일치를 무시하고 패치를 적용합니다.
    /// </summary>
    [RelayCommand]
    private Task ContinueAnywayAsync() => ApplyPatchAsync();

    /// <summary>
    /// 다른 게임 폴더를 선택하도록 게임 위치 화면으로 돌아갑니다.
    /// </summary>
    [RelayCommand]
    private void ChooseAnotherFolder() => State = PatcherState.GameLocation;

    private async Task ApplyPatchAsync()
    {
        State = PatcherState.Patching;
        var progress = new Progress<(string status, double progress)>(report => (StatusText, Progress) = report);

        try
        {
            // 압축 해제와 복사도 UI 스레드 밖에서 실행하고, 진행률은 UI 스레드로 전달됩니다.
            await Task.Run(() => _applier.ApplyPatchAsync(_gameFolder!, _metadata!, _zipData!, progress));
            State = PatcherState.Success;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            State = PatcherState.Failed;
        }
    }
}
