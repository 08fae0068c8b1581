using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using GameModPatcher.ViewModels;

namespace GameModPatcher.Views;

/// <summary>
/// 패처 메인 창. 상태마다 한 화면을 보여줍니다.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 폴더 선택기로 게임 폴더를 고릅니다. 취소하면 화면을 그대로 둡니다.
    /// </summary>
    private async void OnPickFolderClick(object? sender, RoutedEventArgs e)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "게임 폴더 선택" });
        string? gameFolder = folders.Count > 0 ? folders[0].TryGetLocalPath() : null;

        if (gameFolder != null && DataContext is MainViewModel viewModel)
            await viewModel.SelectGameFolderAsync(gameFolder);
    }
}
