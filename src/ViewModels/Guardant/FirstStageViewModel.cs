/*
 * Lets the user choose between a new update and continuing one: Next leads to the
 * question-generating stage when IsNewUpdate is true, which is the default, and to the
 * answer-entry stage otherwise.
 */
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    internal class FirstStageViewModel : StageViewModel
    {
        #region IsNewUpdate

        private bool _isNewUpdate = true;

        public bool IsNewUpdate
        {
            get => _isNewUpdate;
            set => this.RaiseAndSetIfChanged(ref _isNewUpdate, value);
        }

        #endregion

        public override bool CanNext { get; set; }= true;
        public override bool CanPrev { get; set; } = true;
        
        public FirstStageViewModel(IStage prevStage) : base(prevStage)
        {
        }

        public override IStage Next()
        {
            if (IsNewUpdate)
            {
                return new NewUpdateStageViewModel(this);
            }
            
            return new ContinueUpdatingStageViewModel(this);
        }

    }
}
