/*
 * Decodes the Base64 answer and applies it to the key through GuardantUpdate, starting the work
 * from the constructor. UpdateAsync runs on a thread-pool thread and posts every property change
 * to the UI dispatcher, so IsUpdating, ResultText, ErrorText and the navigation flags change only
 * on the UI thread. On success Prev is turned off. On every outcome Next is turned on at the end,
 * and Next shuts the application down.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using GuardantShared;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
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
        
        /// <summary>
        /// Both codes are passed unchanged to TryApplyAnswer together with the decoded answer
        /// bytes.
        /// </summary>
        private readonly string _publicCode;
        private readonly string _base64;

        // Off until the key update ends, so Next cannot close the app while the key is written.
        public override bool CanNext { get; set; }
        public override bool CanPrev { get; set; } = true;
        
        public FinishUpdatingStageViewModel(IStage prevStage, string answerText) : base(prevStage)
        {
            _publicCode = "2LiaDQ==";
            _base64 = "<GUARDANT_PRIVATE_CODE>";

            IsLastStage = true;
            
            // The key update runs off the UI thread so the window stays responsive; the properties
            // it sets are posted back to the UI thread.
            Task.Run(
                () =>
                {
                    UpdateAsync(answerText);
                }
            );
        }

        /// <summary>
        /// Runs synchronously and blocks its caller until TryApplyAnswer returns, which is why the
        /// constructor calls it inside Task.Run.
        /// </summary>
        public void UpdateAsync(string answerText)
        {
            // This is posted rather than set directly because the method runs off the UI thread.
            Dispatcher.UIThread.Post(() => IsUpdating = true);

            try
            {
                // An answer that is not valid Base64 throws FormatException here, and the catch
                // below shows its message.
                var answerByte = System.Convert.FromBase64String(answerText);
                if (GuardantUpdate.Instance.TryApplyAnswer(answerByte, _publicCode, _base64, out var lastError))
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        ResultText = "Ключ успешно обновлен.";
                        // After the key has been written, going back is blocked.
                        CanPrev = false;
                        this.RaisePropertyChanged(nameof(CanPrev));
                    });
                }
                else
                {
                    // lastError is the text that TryApplyAnswer returns when it reports failure.
                    Dispatcher.UIThread.Post(() => ErrorText = lastError);
                }
            }
            catch (Exception e)
            {
                Dispatcher.UIThread.Post(() => ErrorText = e.Message);
            }

            // Runs after success, failure and exceptions alike, so Next always becomes available.
            // Posts at the same priority run in order, so this runs after the result or error
            // update.
            Dispatcher.UIThread.Post(() =>
            {
                IsUpdating = false;
                CanNext = true;
                this.RaisePropertyChanged(nameof(CanNext));
            });
        }

        /// <summary>
        /// Shuts down the desktop application and returns null because no stage follows. Without a
        /// desktop lifetime it only returns null.
        /// </summary>
        public override IStage Next()
        {
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime;
            if (lifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                desktopLifetime.Shutdown();
            }
            
            return null;
        }

    }
}
