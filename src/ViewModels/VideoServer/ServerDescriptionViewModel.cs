using DominationLicenseUpdater.Infrastructure;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    internal class ServerDescriptionViewModel : ViewModelBase
    {
        public ServerDescriptionViewModel(ServerDescription serverDescription, string address, string serverTitle)
        {
            DisplayName = $"{serverTitle ?? serverDescription.Name} ({address})";
        }

        public string DisplayName { get; }
    }
}
