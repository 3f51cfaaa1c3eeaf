/*
 * Asks GuardantUpdate for a question on a thread-pool thread as soon as it is built. Back on the
 * UI thread, it serialises the question, key id, end-user public code and hash to JSON and stores
 * the result as ResultText. The copy and save commands are enabled only while ResultText is
 * non-empty, and Next is enabled only after serialisation succeeds. IsUpdating stays true while
 * the question is generated. A failure puts the reported error or the exception message into
 * ErrorText. The key id taken from the question becomes the default name of the saved file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using GuardantShared;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    internal class NewUpdateStageViewModel : StageViewModel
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

        private bool _isUpdating;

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

        #region CopyToClipboardCommand

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CopyToClipboardCommand { get; }

        /// <summary>
        /// Clears any earlier error, then starts the clipboard write without awaiting it. Each step
        /// toward the clipboard is null-checked, so without a desktop main window nothing is
        /// copied.
        /// </summary>
        private void OnCopyToClipboardCommandExecuted()
        {
            ErrorText = "";
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Clipboard?.SetTextAsync(ResultText);
        }

        #endregion

        #region SaveToFileCommand

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveToFileCommand { get; }

        /// <summary>
        /// Suggests a file named after the key id, such as 305419896.json, or dongle.json while no
        /// id is known.
        /// </summary>
        private async void OnSaveToFileCommandExecuted()
        {
            ErrorText = "";
            var dlg = new SaveFileDialog();
            dlg.InitialFileName = _keyId.HasValue ? $"{_keyId}" : "dongle";
            dlg.DefaultExtension = "json";
            // An empty Documents path becomes null, which leaves the start folder to the dialog.
            dlg.Directory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) is { Length: > 0 } documents ? documents : null;

            var filters = new List<FileDialogFilter>();
            var filter = new FileDialogFilter();
            filter.Extensions.Add("json");
            filter.Name = "Json files";
            filters.Add(filter);
            dlg.Filters = filters;

            if (Avalonia.Application.Current is not null &&
                Avalonia.Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                var result = await dlg.ShowAsync(desktopLifetime.MainWindow);
                // null means the dialog was cancelled.
                if (result is not null)
                {
                    try
                    {
                        // Writes the JSON text as it is. A write failure shows its message in
                        // ErrorText.
                        File.WriteAllText(result, ResultText);
                    }
                    catch (Exception e)
                    {
                        ErrorText = e.Message;
                    }
                }
            }
        }

        #endregion

        private readonly string _publicCode;
        private readonly string _base64;

        public override bool CanPrev { get; set; } = true;
        /// <summary>
        /// Stored here so the background task can send its result back to the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;

        public NewUpdateStageViewModel(IStage prevStage) : base(prevStage)
        {
            ErrorText = "";
            // Both commands use the same rule: they are enabled once ResultText is non-empty,
            // which happens only after a question has been serialised.
            IObservable<bool> isCopyToClipboardCanExecute =
                this.WhenAnyValue(
                    vm => vm.ResultText,
                    (string s) => !string.IsNullOrEmpty(s)
                );

            IObservable<bool> isSaveToFileCanExecute =
                this.WhenAnyValue(
                    vm => vm.ResultText,
                    (string s) => !string.IsNullOrEmpty(s)
                );
            
            CopyToClipboardCommand = ReactiveCommand.Create(OnCopyToClipboardCommandExecuted, isCopyToClipboardCanExecute);
            SaveToFileCommand = ReactiveCommand.Create(OnSaveToFileCommandExecuted, isSaveToFileCanExecute);
            
            _publicCode = "2LiaDQ==";
            _base64 = "<GUARDANT_PRIVATE_CODE>";
            _dispatcher = Dispatcher.UIThread;

            // Next stays off and the busy flag stays on until the background task reports back.
            CanNext = false;
            IsUpdating = true;
            
            System.Threading.Tasks.Task.Run(
                () =>
                {
                    // Runs off the UI thread. The out values are read only later, inside the
                    // dispatcher callback.
                    var result = GuardantUpdate.Instance.TryGenerateQuestion(out var question, out var id, out var endUserPublicCode, _publicCode,
                        _base64, out var hash, out var lastError);

                    // InvokeAsync queues the callback on the UI thread. Its task is not awaited,
                    // so the background task ends once the callback is queued.
                    _dispatcher.InvokeAsync(
                        () =>
                        {
                            if (result)
                            {
                                NumberQuestion numberQuestion = new NumberQuestion(question, id, endUserPublicCode, hash);
                                try
                                {
                                    // System.Text.Json throws NotSupportedException for types it
                                    // cannot serialise, and only that exception is caught here.
                                    ResultText = JsonSerializer.Serialize(numberQuestion);

                                    // Stored for the default file name used by the save command.
                                    this._keyId = numberQuestion.DongleId;
                                    CanNext = true;
                                    // Raised by hand because CanNext is an auto-property. The
                                    // failure branches set it to false without raising, which
                                    // matches its starting value.
                                    this.RaisePropertyChanged(nameof(CanNext));
                                }
                                catch (NotSupportedException e)
                                {
                                    ErrorText = e.Message;
                                    CanNext = false;
                                }
                            }
                            else
                            {
                                ErrorText = lastError;
                                CanNext = false;
                            }

                            // Cleared in every outcome, after the result or the error has been
                            // set.
                            IsUpdating = false;
                        }
                    );
                });
        }

        public override bool CanNext { get; set; }


        /// <summary>
        /// Passes only this stage on as the previous one, and the answer is entered on the next
        /// stage.
        /// </summary>
        public override IStage Next()
        {
            return new ContinueUpdatingStageViewModel(this);
        }

        private uint? _keyId = null;
    }
}
