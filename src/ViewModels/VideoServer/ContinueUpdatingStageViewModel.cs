/*
 * Lets the user pick a licence file with an open-file dialog, reads its text and keeps it for the
 * finish stage, which receives it together with the connection from the first stage.
 * LoadLicenseFile sets the text, the message and both flags together, whether called from the
 * dialog command or directly, as the tests do. Prev stays enabled throughout.
 */
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DominationLicenseUpdater.Infrastructure;
using DominationLicenseUpdater.Properties;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    /// <summary>
    /// Stage where the licence file received from support is loaded; Next is enabled only once a
    /// licence is loaded.
    /// </summary>
    internal class ContinueUpdatingStageViewModel : StageViewModel
    {
        /// <summary>
        /// Connection chosen on the first stage; this stage only passes it on to the finish stage.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;

        #region LicenseText

        private string _licenseText = "";

        public string LicenseText
        {
            get => _licenseText;
            set => this.RaiseAndSetIfChanged(ref _licenseText, value);
        }

        #endregion

        #region IsVideoLicenseUploaded

        private bool _isVideoLicenseUploaded;

        public bool IsVideoLicenseUploaded
        {
            get => _isVideoLicenseUploaded;
            private set => this.RaiseAndSetIfChanged(ref _isVideoLicenseUploaded, value);
        }

        #endregion

        #region InfoText

        private string _infoText = "";

        public string InfoText
        {
            get => _infoText;
            private set => this.RaiseAndSetIfChanged(ref _infoText, value);
        }

        #endregion

        #region UploadLicenseFileCommand

        public ReactiveCommand<Unit, Unit> UploadLicenseFileCommand { get; }

        private async Task OnUploadLicenseFileCommandExecuted()
        {
            // The dialog opens in the saved working directory when one is set; otherwise Directory
            // stays unset.
            var dialog = new OpenFileDialog { AllowMultiple = false };
            if (!string.IsNullOrEmpty(SettingsApp.Default.WorkingDir))
                dialog.Directory = SettingsApp.Default.WorkingDir;

            // Without a classic desktop lifetime there is no main window to own the dialog, so the
            // command does nothing.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                var result = await dialog.ShowAsync(desktopLifetime.MainWindow);
                // Null or empty means nothing was picked.
                if (result is { Length: > 0 })
                    LoadLicenseFile(result[0]);
            }
        }

        /// <summary>
        /// Reads the whole file as text. A blank file sets an "empty file" message but keeps its
        /// whitespace text; a read error clears LicenseText and shows the exception message. For
        /// example, an empty temp file gives the empty-file message, so IsVideoLicenseUploaded and
        /// CanNext become false.
        /// </summary>
        public void LoadLicenseFile(string path)
        {
            try
            {
                LicenseText = File.ReadAllText(path);
                InfoText = string.IsNullOrWhiteSpace(LicenseText) ? "Файл лицензии пуст. Выберите другой файл." : "";
            }
            catch (Exception e)
            {
                LicenseText = "";
                InfoText = "Не удалось прочитать файл лицензии: " + e.Message;
            }

            // Success is judged only by InfoText being empty, so every failure branch above must
            // leave a non-empty message.
            IsVideoLicenseUploaded = InfoText == "";
            CanNext = IsVideoLicenseUploaded;
            // CanNext is a plain auto-property, so its change is announced by hand for anything
            // watching it, such as the wizard's Next command.
            this.RaisePropertyChanged(nameof(CanNext));
        }

        #endregion

        public override bool CanNext { get; set; }
        public override bool CanPrev { get; set; } = true;

        public ContinueUpdatingStageViewModel(IStage prevStage, ConnectionInfo connectionInfo) : base(prevStage)
        {
            _connectionInfo = connectionInfo;
            UploadLicenseFileCommand = ReactiveCommand.CreateFromTask(OnUploadLicenseFileCommandExecuted);
        }

        /// <summary>
        /// Hands the loaded text and the connection to the finish stage, which starts sending at
        /// once on construction.
        /// </summary>
        public override IStage Next()
        {
            return new FinishUpdatingStageViewModel(this, _connectionInfo, LicenseText);
        }
    }
}
