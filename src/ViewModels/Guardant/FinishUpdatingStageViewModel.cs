using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DominationLicenseUpdater.Infrastructure;
using GuardantShared;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    /// <summary>
    /// Final stage: writes the vendor's answer to the key and turns Next into closing the app.
    /// </summary>
    internal class FinishUpdatingStageViewModel : StageViewModel
    {
        #region ResultText

        private string _resultText = "";

        public string ResultText
        {
            get => _resultText;
            private set => this.RaiseAndSetIfChanged(ref _resultText, value);
        }

        #endregion

        #region IsUpdating

        private bool _isUpdating = false;

        public bool IsUpdating
        {
            get => _isUpdating;
            private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
        }

        #endregion

        #region ErrorText

        private string _errorText = "";

        public string ErrorText
        {
            get => _errorText;
            private set => this.RaiseAndSetIfChanged(ref _errorText, value);
        }
        
        #endregion
        
        private readonly string _publicCode;
        private readonly string _base64;

        public override bool CanNext { get; set; }= true;
        public override bool CanPrev { get; set; } = true;
        
        public FinishUpdatingStageViewModel(IStage prevStage, string answerText) : base(prevStage)
        {
            _publicCode = "2LiaDQ==";
            _base64 = "<GUARDANT_PRIVATE_CODE>";

            IsLastStage = true;
            
            // The key update runs off the UI thread so the window stays responsive; the properties
            // it sets raise change notifications from that worker thread.
            Task.Run(
                () =>
                {
                    UpdateAsync(answerText);
                }
            );
        }

        public void UpdateAsync(string answerText)
        {
            IsUpdating = true;

            try
            {
                // Bad Base64 throws here and is shown through the catch below.
                var answerByte = System.Convert.FromBase64String(answerText);
                if (GuardantUpdate.Instance.TryApplyAnswer(answerByte, _publicCode, _base64, out var lastError))
                {
                    ResultText = "Ключ успешно обновлен.";
                    // After a successful write, Back is disabled so the same answer cannot be
                    // re-entered from this flow.
                    CanPrev = false;
                }
                else
                {
                    ErrorText = lastError;
                }
            }
            catch (Exception e)
            {
                ErrorText = e.Message;
            }

            // Cleared on every path, success or failure, because both branches and the catch fall
            // through to here.
            IsUpdating = false;
        }

        public override IStage Next()
        {
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime;
            if (lifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                desktopLifetime.Shutdown();
            }
            
            // Null ends the stage chain; the app is already shutting down.
            return null;
        }

    }
}
