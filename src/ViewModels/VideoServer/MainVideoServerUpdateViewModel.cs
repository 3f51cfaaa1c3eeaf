/*
 * Drives the video-server wizard. It starts on the first stage, and its Next and Prev commands
 * replace CurrentStage with whatever the current stage's Next or Prev returns. Each command is
 * enabled by the current stage's CanNext or CanPrev, observed through CurrentStage, so stages must
 * announce changes to those flags. Going back past the first stage raises CloseUpdateVideoServer.
 */
using System;
using System.Reactive;
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    internal class MainVideoServerUpdateViewModel : ViewModelBase
    {
        public event EventHandler CloseUpdateVideoServer;

        #region CurrentStage

        private IStage _currentStage;

        public IStage CurrentStage
        {
            get => _currentStage;
            private set => this.RaiseAndSetIfChanged(ref _currentStage, value);
        }

        #endregion

        public ReactiveCommand<Unit, Unit> NextCommand { get; }

        public ReactiveCommand<Unit, Unit> PrevCommand { get; }

        public MainVideoServerUpdateViewModel()
        {
            // The first stage has no previous stage; the main-window test shows that Prev from it
            // closes the wizard.
            CurrentStage = new FirstStageViewModel(null);

            // WhenAnyValue follows the property chain, so the command re-checks CanNext both when
            // the stage is swapped and when the current stage raises a change for CanNext.
            NextCommand = ReactiveCommand.Create(() => { CurrentStage = CurrentStage?.Next(); },
                this.WhenAnyValue(vm => vm.CurrentStage.CanNext));
            PrevCommand = ReactiveCommand.Create(OnPrevCommandExecuted, this.WhenAnyValue(vm => vm.CurrentStage.CanPrev));
        }

        private void OnPrevCommandExecuted()
        {
            CurrentStage = CurrentStage?.Prev();
            // Back from the first stage closes the wizard.
            if (CurrentStage == null)
                CloseUpdateVideoServer?.Invoke(this, EventArgs.Empty);
        }
    }
}
