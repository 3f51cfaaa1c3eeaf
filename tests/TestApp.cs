using System;
using System.Threading;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using DominationLicenseUpdater.ViewModels;
using DominationLicenseUpdater.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(DominationLicenseUpdater.Tests.TestApp))]

namespace DominationLicenseUpdater.Tests
{
    public static class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();

        /// <summary>
        /// The main window as the program opens it, with its menu.
        /// </summary>
        internal static MainWindowViewModel OpenMainWindow()
        {
            var menu = new MainWindowViewModel();
            new MainWindow { DataContext = menu }.Show();
            return menu;
        }

        /// <summary>
        /// Runs the UI thread's work until the condition holds, for work that ends in the background.
        /// </summary>
        internal static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }
    }
}
