/*
 * Runs the Guardant update wizard: it holds the current stage, shows an image chosen by
 * isAnalytics, and exposes Next and Prev commands. Those commands are enabled according to the
 * current stage's CanNext and CanPrev. Next replaces the stage with whatever that stage's Next
 * returns. Prev replaces it with the stage's Prev result and raises CloseUpdateGuardant when that
 * result is null. The wizard starts at FirstStageViewModel with no previous stage.
 */
using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    internal class MainGuardantUpdateViewModel : ViewModelBase, IDisposable
    {
        #region Image

        public DrawingImage _image;

        public DrawingImage Image
        {
            get => _image;
            private set => this.RaiseAndSetIfChanged(ref _image, value);
        }

        #endregion

        public event EventHandler CloseUpdateGuardant;


        #region CurrentStage

        private IStage _currentStage;

        public IStage CurrentStage
        {
            get => _currentStage;
            private set => this.RaiseAndSetIfChanged(ref _currentStage, value);
        }

        #endregion

        public ReactiveCommand<Unit, Unit> NextStageCommand { get; }

        /// <summary>
        /// The nested path fires both when CurrentStage is replaced and when the stage raises a
        /// CanNext change. Stages must therefore raise that change by hand, because their CanNext
        /// is an auto-property.
        /// </summary>
        private IObservable<bool> canNextStageCommandExecute =>
            this.WhenAnyValue(vm => vm.CurrentStage.CanNext);

        private void OnNextStageCommandExecuted()
        {
            // The final stage's Next returns null, which leaves CurrentStage null.
            CurrentStage = CurrentStage?.Next();
        }

        public ReactiveCommand<Unit, Unit> PrevStageCommand { get; }

        private IObservable<bool> canPrevStageCommandExecute =>
            this.WhenAnyValue(vm => vm.CurrentStage.CanPrev);

        private void OnPrevStageCommandExecuted()
        {
            // A null result means there was nothing to go back to, so the owner is told to close
            // the wizard.
            CurrentStage = CurrentStage?.Prev();
            if (CurrentStage == null)
                CloseUpdateGuardant?.Invoke(this, EventArgs.Empty);
        }

        public MainGuardantUpdateViewModel(bool isAnalytics)
        {
            SetImage(isAnalytics);
            CurrentStage = new FirstStageViewModel(null);

            NextStageCommand = ReactiveCommand.Create(OnNextStageCommandExecuted, canNextStageCommandExecute);
            PrevStageCommand = ReactiveCommand.Create(OnPrevStageCommandExecuted, canPrevStageCommandExecute);
        }

        /// <summary>
        /// Looks up a DrawingImage resource under one of two keys. If there is no application or no
        /// such resource, Image is left unchanged.
        /// </summary>
        private void SetImage(bool isAnalytics)
        {
            if (isAnalytics)
            {
                if (Avalonia.Application.Current is not null &&
                    Avalonia.Application.Current.TryFindResource("KeyAnalyticsImage", out var obj))
                {
                    if (obj is not null)
                        Image = (DrawingImage)obj;
                }
            }
            else
            {
                if (Avalonia.Application.Current is not null &&
                    Avalonia.Application.Current.TryFindResource("KeyEnterpriseImage", out var obj))
                {
                    if (obj is not null)
                        Image = (DrawingImage)obj;
                }
            }
        }

        private bool CanExecute(object arg)
        {
            return CurrentStage?.CanNext ?? false;
        }

        public void Dispose()
        {
        }
    }
}
