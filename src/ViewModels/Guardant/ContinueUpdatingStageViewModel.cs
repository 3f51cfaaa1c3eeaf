/*
 * Takes an answer text from the clipboard, from a chosen JSON file or from direct entry, and
 * passes it to the finishing stage. Setting ResultText runs the validation, which checks that the
 * text decodes as Base64 and sets ErrorText and CanNext to match. The setter then raises the
 * CanNext change so the host's Next command updates. The file command opens in the folder stored
 * in the user-scoped WorkingDir setting and saves the folder of each chosen file back there. Prev
 * is always enabled, and Next is enabled only while the text decodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using DominationLicenseUpdater.Properties;
using MessageBox.Avalonia;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    internal class ContinueUpdatingStageViewModel : StageViewModel
    {
        private string _resultText = "";

        public string ResultText
        {
            get => _resultText;
            set
            {
                this.RaiseAndSetIfChanged(ref _resultText, value);

                CanNext = !string.IsNullOrEmpty(ResultText);
                try
                {
                    // Clearing the old error first means a successful decode leaves no message
                    // from an earlier bad entry.
                    ErrorText = "";

                    // Whitespace-only input, such as three spaces, turns Next off but shows no
                    // error text.
                    if (string.IsNullOrEmpty(ResultText) ||  string.IsNullOrWhiteSpace(ResultText))
                        CanNext = false;
                    else
                    {
                        // The decoded bytes are thrown away, so this is only a format check.
                        // "QUJD" passes, while "QUJ" throws FormatException because its length is
                        // not a multiple of four.
                        System.Convert.FromBase64String(ResultText);
                        CanNext = true;
                    }
                }
                catch (FormatException)
                {
                    // Malformed Base64 shows this fixed message to the user instead of the
                    // exception text.
                    ErrorText = "Ответ поврежден. Проверьте правильность введенных данных!";
                    CanNext = false;
                }
                catch (Exception e)
                {
                    // Any other failure shows the exception's own message.
                    ErrorText = e.Message;
                    CanNext = false;
                }
                 
                // CanNext is an auto-property and raises no notification itself. It is raised once
                // here, after its final value is known, so the host's WhenAnyValue on
                // CurrentStage.CanNext re-evaluates.
                this.RaisePropertyChanged(nameof(CanNext));
            }
        }

        private string _errorText = "";

        public string ErrorText
        {
            get => _errorText;
            // Set only from the validation above and from the file command.
            private set => this.RaiseAndSetIfChanged(ref _errorText, value);
        }
        
        #region GetFromClipboardCommand

        public ICommand GetFromClipboardCommand { get; }

        /// <summary>
        /// Passes the main window's clipboard text through the ResultText setter, so it is
        /// validated the same way as typed input.
        /// </summary>
        private async void OnGetFromClipboardCommandExecuted()
        {
            ResultText = await ((IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current.ApplicationLifetime).MainWindow.Clipboard.GetTextAsync();
        }

        #endregion


        #region GetFromFileCommand
        
        public ICommand GetFromFileCommand { get; }

        /// <summary>
        /// Shows a single-file picker filtered to .json, stores the chosen file's folder, then
        /// loads the whole file as the answer text.
        /// </summary>
        private async void OnGetFromFileCommandExecuted()
        {
            try
            {
                // An empty setting, as on first use, starts the dialog in the user profile folder.
                string? dir = string.IsNullOrEmpty(SettingsApp.Default.WorkingDir)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                    : SettingsApp.Default.WorkingDir;
                var dialog = new OpenFileDialog(){AllowMultiple = false};
                var filters = new List<FileDialogFilter>();
                FileDialogFilter filter = new FileDialogFilter();
                filter.Extensions.Add("json");
                filter.Name = "Json files";
                filters.Add(filter);
                dialog.Directory = dir;
                dialog.Filters = filters;

                if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
                {
                    var resultDialog = await dialog.ShowAsync(desktopLifetime.MainWindow);
                    // A cancelled dialog gives null or an empty array, and then nothing changes.
                    if (resultDialog != null && resultDialog.Length > 0)
                    {
                        try
                        {
                            // The folder is saved in its own try block, so a settings error only
                            // shows a message and the file is still read.
                            SettingsApp.Default.WorkingDir = System.IO.Path.GetDirectoryName(resultDialog[0]);
                            SettingsApp.Default.Save();
                        }
                        catch (Exception e)
                        {
                            ShowMessage("Ошибка сохранения настроек программы: " + e.Message);
                        }
                        
                        try
                        {
                            ResultText = File.ReadAllText(resultDialog[0]);
                        }
                        catch (Exception e)
                        {
                            // A read failure leaves ResultText, and so CanNext, unchanged and
                            // shows only the error.
                            ErrorText = e.Message;
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while building or showing the dialog show the full exception text,
                // including the stack trace.
                ErrorText = e.ToString();
            }
        }
        #endregion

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
        
        
        public override bool CanPrev { get; set; } = true;
        public override bool CanNext { get; set; }

        /// <summary>
        /// Neither command is given a can-execute observable, so both stay enabled.
        /// </summary>
        public ContinueUpdatingStageViewModel(IStage prevStage) : base(prevStage)
        {
            GetFromClipboardCommand = ReactiveCommand.Create(OnGetFromClipboardCommandExecuted);
            GetFromFileCommand = ReactiveCommand.Create(OnGetFromFileCommandExecuted);
        }

        /// <summary>
        /// Hands the validated text to the finishing stage, which starts applying it as soon as it
        /// is built.
        /// </summary>
        public override IStage Next()
        {
            return new FinishUpdatingStageViewModel(this, ResultText);
        }

    }
}
