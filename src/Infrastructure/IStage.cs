namespace DominationLicenseUpdater.Infrastructure
{
    /// <summary>
    /// One stage of a wizard: the wizard moves through Next() and Prev() when CanNext and CanPrev
    /// allow it; Prev() from the first stage gives null, which closes the wizard.
    /// </summary>
    public interface IStage
    {
        bool CanNext { get; }
        bool CanPrev { get; }
        bool IsLastStage { get; }
        IStage Next();
        IStage Prev();
    }
}
