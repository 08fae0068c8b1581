/*
 * Loads the XAML-declared application; on a desktop lifetime it builds the main window around a
 * new MainViewModel and starts the patcher flow.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using GameModPatcher.ViewModels;
using GameModPatcher.Views;

namespace GameModPatcher;

/// <summary>
/// 패처 애플리케이션. 메인 창을 만들고 패처를 시작합니다.
/// </summary>
public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var viewModel = new MainViewModel();
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
            // StartAsync is called after the window and its DataContext are set, so bound screens
            // follow each State change. The task is not awaited, so framework initialization
            // finishes first.
            _ = viewModel.StartAsync();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
