/*
 * Empty ReactiveObject base shared by the view models; it adds no members of its own.
 */
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
