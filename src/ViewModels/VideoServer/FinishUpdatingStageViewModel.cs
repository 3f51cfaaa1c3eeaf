/*
 * Starts sending the licence text to the server as soon as it is constructed. It shows either the
 * server's reply or the exception message, and then enables Next, which shuts the desktop
 * application down. IsUpdating brackets the request so the view can show progress.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    /// <summary>
    /// Final stage: sends the licence to the server and shows its answer; Next closes the program.
    /// </summary>
    internal class FinishUpdatingStageViewModel : StageViewModel
    {
        #region IsUpdating

        private bool _isUpdating;

        public bool IsUpdating
        {
            get => _isUpdating;
            private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
        }

        #endregion

        #region Messages

        private string _successMessage = "";

        public string SuccessMessage
        {
            get => _successMessage;
            private set => this.RaiseAndSetIfChanged(ref _successMessage, value);
        }

        private string _errorMessage = "";

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        #endregion

        // Off until the server answers, so Next cannot close the app while the licence is sent.
        public override bool CanNext { get; set; }
        public override bool CanPrev { get; set; } = true;

        /// <summary>
        /// Marks itself as the last stage and starts the send without awaiting it; any exception
        /// from the client call is caught inside ApplyLicenseAsync.
        /// </summary>
        public FinishUpdatingStageViewModel(IStage prevStage, ConnectionInfo connectionInfo, string licenseText)
            : base(prevStage)
        {
            IsLastStage = true;
            _ = ApplyLicenseAsync(connectionInfo, licenseText);
        }

        private async Task ApplyLicenseAsync(ConnectionInfo connectionInfo, string licenseText)
        {
            IsUpdating = true;
            try
            {
                // The string returned by the client becomes the success message; on failure
                // SuccessMessage stays empty and ErrorMessage gets the exception text.
                SuccessMessage = await VideoServerClient.ApplyLicenseAsync(connectionInfo, licenseText);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }

            // Reached on both success and failure, so Next becomes available either way; CanNext
            // is an auto-property, so it is announced by hand.
            IsUpdating = false;
            CanNext = true;
            this.RaisePropertyChanged(nameof(CanNext));
        }

        /// <summary>
        /// Returns null because there is no further stage; with no classic desktop lifetime the
        /// shutdown call is skipped and null is still returned.
        /// </summary>
        public override IStage Next()
        {
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
            return null;
        }
    }
}
