/*
 * Shows a video server's description together with an encoded license info string, and lets the
 * user copy that string to the clipboard or save it to a text file. Saving stores the chosen
 * folder in the WorkingDir setting and then shows the saved file in the platform's file manager.
 * Both commands take the text as their command parameter, so the view decides what is copied or
 * saved. Next moves to the VideoServer answer stage with the same connection info. Failures appear
 * in message boxes rather than in a property.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using DominationLicenseUpdater.Properties;
using MessageBox.Avalonia;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    internal class NewUpdateStageViewModel : StageViewModel, IDisposable
    {
        #region LicenseInfoEncodedString

        private string _licenseInfoEncodedString;

        public string LicenseInfoEncodedString
        {
            get => _licenseInfoEncodedString;
            set => this.RaiseAndSetIfChanged(ref _licenseInfoEncodedString, value);
        }

        #endregion

        #region ServerDescription

        /// <summary>
        /// Required: the constructor throws ArgumentNullException for null, and the value is passed
        /// to the next stage.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;
        /// <summary>
        /// Its Sticker is the default file name when saving.
        /// </summary>
        private ServerDescription _serverDescription;

        #endregion

        #region ServerDescriptionViewModel

        private ServerDescriptionViewModel _serverDescriptionViewModel;

        public ServerDescriptionViewModel ServerDescriptionViewModel
        {
            get => _serverDescriptionViewModel;
            set => this.RaiseAndSetIfChanged(ref _serverDescriptionViewModel, value); 
        }

        #endregion

        public NewUpdateStageViewModel(IStage prevStage,
            ServerDescription serverDescription,
            string licenseInfoEncodedString,
            ConnectionInfo connectionInfo, string serverTitle) : base(prevStage)
        {
            // Neither command has a can-execute condition, so both are always enabled.
            CopyLicenseToClipboardCommand = ReactiveCommand.Create<string>(ClipboardSetText);
            SaveLicenseToFileCommand = ReactiveCommand.Create<string>(SaveLicenseToFile);

            _serverDescription = serverDescription;
            _connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
            
            // The address is shown as host and port joined by a colon, for example host:8080.
            ServerDescriptionViewModel = new ServerDescriptionViewModel(_serverDescription,$"{connectionInfo.Host}:{connectionInfo.Port}", serverTitle );
            LicenseInfoEncodedString = licenseInfoEncodedString;
        }

        public override bool CanNext { get; set; } = true;
        public override bool CanPrev { get; set; } = true;

        #region CopyLicenseToClipboardCommand

        public ReactiveCommand<string, Unit> CopyLicenseToClipboardCommand { get; }

        #endregion


        #region SaveLicenseToFileCommand

        public ReactiveCommand<string, Unit> SaveLicenseToFileCommand { get; }
                
        /// <summary>
        /// Starts in Documents, falls back to Desktop when the system reports no Documents folder,
        /// and uses the dialog's default when both are empty. It offers a .txt filter and an
        /// all-files filter.
        /// </summary>
        private async void SaveLicenseToFile(string text)
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(dir))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            var dlg = new SaveFileDialog();
            // Suggests the server's Sticker as the file name, with txt as the default extension.
            dlg.InitialFileName = _serverDescription.Sticker;
            dlg.DefaultExtension ="txt";
            dlg.Directory = string.IsNullOrEmpty(dir) ? null : dir;
            FileDialogFilter filter = new FileDialogFilter();
            filter.Extensions.Add("txt");
            filter.Name = "Text files";
            dlg.Filters.Add(filter);
            
            filter = new FileDialogFilter();
            filter.Extensions.Add("*");
            filter.Name = "All files";
            dlg.Filters.Add(filter);

            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                var result = await dlg.ShowAsync(desktopLifetime.MainWindow); 
                // null means the dialog was cancelled.
                if (result != null)
                {
                    try
                    {
                        // Saving the folder is kept apart from writing the file, so a settings
                        // error shows a message and the file is still written.
                        SettingsApp.Default.WorkingDir = System.IO.Path.GetDirectoryName(result);
                        SettingsApp.Default.Save();
                    }
                    catch (Exception e)
                    {
                        ShowMessage("Ошибка сохранения настроек программы: " + e.Message);
                    }

                    try
                    {
                        File.WriteAllText(result, text);
                        // The returned task is discarded, so saving finishes without waiting for
                        // the file manager.
                        _ = OpenFolder(result);
                    }
                    catch (Exception e)
                    {
                        ShowMessage("Ошибка сохранения в файл: " + e.Message);
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows the saved file in the file manager: Explorer with /select on Windows, open -R on
        /// macOS, and a D-Bus ShowItems call to the freedesktop file manager on Linux. If that call
        /// exits non-zero, or on any other platform, the folder that contains the file is opened
        /// through the shell instead.
        /// </summary>
        private async Task OpenFolder(string path)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using var fileOpener = new Process();
                fileOpener.StartInfo.FileName = "explorer";
                // The path is quoted so that spaces do not split the argument, for example
                // /select,"C:\Data\my license.txt".
                fileOpener.StartInfo.Arguments = "/select,\"" + path + "\"";
                
                fileOpener.Start();
                await fileOpener.WaitForExitAsync();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                using var fileOpener = new Process();
                fileOpener.StartInfo.FileName = "open";
                fileOpener.StartInfo.ArgumentList.Add("-R");
                fileOpener.StartInfo.ArgumentList.Add(path);
                
                fileOpener.Start();
                await fileOpener.WaitForExitAsync();
            }
            else
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // ShowItems takes an array of file URIs and a startup id, and the id is passed
                    // as an empty string.
                    using var fileOpener = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = @"dbus-send",
                            ArgumentList =
                            {
                                "--print-reply",
                                "--dest=org.freedesktop.FileManager1",
                                "/org/freedesktop/FileManager1",
                                "org.freedesktop.FileManager1.ShowItems",
                                "array:string:file://" + path,
                                "string:"
                            },
                            UseShellExecute = true
                        }
                    };
                    
                    fileOpener.Start();
                    await fileOpener.WaitForExitAsync();

                    // Exit code 0 means the D-Bus call got a reply. Any other code falls through
                    // to opening the folder.
                    if (fileOpener.ExitCode == 0)
                        return;
                }
                
                // Opening a directory path through shell execute lets the system's default handler
                // show the folder.
                using var folderOpener = new Process();
                folderOpener.StartInfo.FileName = System.IO.Path.GetDirectoryName(path);
                folderOpener.StartInfo.UseShellExecute = true;
                
                folderOpener.Start();
                await folderOpener.WaitForExitAsync();
            }
        }
        
        #endregion

        /// <summary>
        /// Moves to the VideoServer answer stage with the same connection info.
        /// </summary>
        public override IStage Next()
        {
            return new ContinueUpdatingStageViewModel(this, _connectionInfo);
        }

        /// <summary>
        /// Each step toward the clipboard is null-checked, so without a desktop main window nothing
        /// is copied and no message appears.
        /// </summary>
        private void ClipboardSetText(string text)
        {
            try
            {
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Clipboard?.SetTextAsync(text);
            }
            catch (Exception e)
            {
                ShowMessage("Ошибка копирования в буфер обмена: " + e.Message);
            }
        }
        
        /// <summary>
        /// Runs a modal message box owned by the main window on the UI thread. Callers do not wait
        /// for it to close.
        /// </summary>
        private async void ShowMessage(string message)
        {
            await Dispatcher.UIThread.InvokeAsync(
                async () =>
                {
                    if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
                    {
                        var box = MessageBoxManager.GetMessageBoxStandardWindow("Domination. Обновление лицензии.", message);
                        await box.ShowDialog(desktopLifetime.MainWindow);
                    }
                });
        }
        
        
        public void Dispose()
        {
        }
    }
}
