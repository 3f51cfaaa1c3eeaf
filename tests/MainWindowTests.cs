/*
 * Checks that each of the three menu commands opens its wizard on its first stage, that the two
 * Guardant commands differ in the image resource they show, and that Prev on each first stage
 * clears CurrentViewModel and so returns to the menu.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using DominationLicenseUpdater.ViewModels.Guardant;
using DominationLicenseUpdater.ViewModels.VideoServer;
using Xunit;

namespace DominationLicenseUpdater.Tests
{
    public class MainWindowTests
    {
        [AvaloniaFact]
        public void EachMenuButtonOpensItsWizardAndBackOnTheFirstStageShowsTheMenuAgain()
        {
            var menu = TestApp.OpenMainWindow();

            menu.NextOnPageCommand.Execute().Subscribe();
            var analytics = Assert.IsType<MainGuardantUpdateViewModel>(menu.CurrentViewModel);
            Assert.IsType<ViewModels.Guardant.FirstStageViewModel>(analytics.CurrentStage);
            // The analytics wizard's Image must be the very resource instance named
            // KeyAnalyticsImage, and the other Guardant wizard's must be the KeyEnterpriseImage
            // one.
            Assert.Same(Application.Current.FindResource("KeyAnalyticsImage"), analytics.Image);
            analytics.PrevStageCommand.Execute().Subscribe();
            Assert.Null(menu.CurrentViewModel);

            menu.NextOnPageEntCommand.Execute().Subscribe();
            var enterprise = Assert.IsType<MainGuardantUpdateViewModel>(menu.CurrentViewModel);
            Assert.Same(Application.Current.FindResource("KeyEnterpriseImage"), enterprise.Image);
            enterprise.PrevStageCommand.Execute().Subscribe();
            Assert.Null(menu.CurrentViewModel);

            menu.NextOnPageVsCommand.Execute().Subscribe();
            var videoServer = Assert.IsType<MainVideoServerUpdateViewModel>(menu.CurrentViewModel);
            Assert.IsType<ViewModels.VideoServer.FirstStageViewModel>(videoServer.CurrentStage);
            videoServer.PrevCommand.Execute().Subscribe();
            Assert.Null(menu.CurrentViewModel);
        }
    }
}
