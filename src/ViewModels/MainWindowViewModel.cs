/*
 * Keeps which wizard, if any, is shown over the menu. Each of the three commands builds a wizard
 * view model, subscribes to its close event and then makes it CurrentViewModel. The close handler
 * sets CurrentViewModel back to null, which is the state in which the menu itself is visible.
 */
using System.Reactive;
using DominationLicenseUpdater.ViewModels.Guardant;
using DominationLicenseUpdater.ViewModels.VideoServer;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels
{
    /// <summary>
    /// The main menu: each command opens its wizard over the menu, which shows again once the
    /// wizard closes.
    /// </summary>
    internal class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Null while the menu is shown and no wizard is open.
        /// </summary>
        private ViewModelBase _currentViewModel;

        public ViewModelBase CurrentViewModel
        {
            get => _currentViewModel;
            private set => this.RaiseAndSetIfChanged(ref _currentViewModel, value);
        }

        public ReactiveCommand<Unit, Unit> NextOnPageCommand { get; }
        public ReactiveCommand<Unit, Unit> NextOnPageEntCommand { get; }
        public ReactiveCommand<Unit, Unit> NextOnPageVsCommand { get; }

        public MainWindowViewModel()
        {
            // The two Guardant commands differ only in the flag given to the wizard: true opens it
            // for the analytics key and false for the enterprise key, as the main-window test
            // checks through the wizard's Image.
            NextOnPageCommand = ReactiveCommand.Create(() => OpenGuardantUpdate(true));
            NextOnPageEntCommand = ReactiveCommand.Create(() => OpenGuardantUpdate(false));
            NextOnPageVsCommand = ReactiveCommand.Create(OpenVideoServerUpdate);
        }

        private void OpenGuardantUpdate(bool isAnalytics)
        {
            var guardantUpdate = new MainGuardantUpdateViewModel(isAnalytics);
            // The handler captures this wizard instance, so it disposes exactly the one that
            // raised the close before the menu takes the view back.
            guardantUpdate.CloseUpdateGuardant += (_, _) =>
            {
                guardantUpdate.Dispose();
                CurrentViewModel = null;
            };
            CurrentViewModel = guardantUpdate;
        }

        private void OpenVideoServerUpdate()
        {
            var videoServerUpdate = new MainVideoServerUpdateViewModel();
            // The video-server wizard is only dropped on close, with no Dispose call.
            videoServerUpdate.CloseUpdateVideoServer += (_, _) => CurrentViewModel = null;
            CurrentViewModel = videoServerUpdate;
        }
    }
}
