using DominationLicenseUpdater.Infrastructure;

namespace DominationLicenseUpdater.ViewModels
{
    internal abstract class StageViewModel : ViewModelBase, IStage
    {
        private readonly IStage _prevStage;

        protected StageViewModel(IStage prevStage)
        {
            _prevStage = prevStage;
        }

        public abstract bool CanNext { get; set; }
        public abstract bool CanPrev { get; set; }

        /// <summary>
        /// The last stage's Next closes the program; the wizard shows "Завершить" instead of Back and
        /// Next.
        /// </summary>
        public bool IsLastStage { get; protected set; }

        public abstract IStage Next();

        public virtual IStage Prev()
        {
            return _prevStage;
        }
    }
}
