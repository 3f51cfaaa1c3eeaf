/*
 * Headless tests of the Guardant key wizard, driven through the main menu's analytics command. The
 * constructor sets the key-id environment variable and Dispose clears it, so each test starts with
 * it set even if a previous test removed it. The tests check which stage follows the first, what
 * the new-update stage shows with and without a key, and the base64 checks of the continue stage.
 * They also check that the finish stage reports a refusal and changes bound values only on the UI
 * thread.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DominationLicenseUpdater.ViewModels.Guardant;
using GuardantShared;
using Xunit;

namespace DominationLicenseUpdater.Tests
{
    public class GuardantWizardTests : IDisposable
    {
        /// <summary>
        /// Fixed key id that the new-update stage is expected to report back in its request JSON.
        /// </summary>
        private const uint KeyId = 305419896;

        public GuardantWizardTests()
        {
            Environment.SetEnvironmentVariable(GuardantUpdate.KeyIdVariable, KeyId.ToString());
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(GuardantUpdate.KeyIdVariable, null);
        }

        /// <summary>
        /// The analytics key wizard opened from the main window, past its first stage.
        /// </summary>
        private static MainGuardantUpdateViewModel OpenWizard(bool isNewUpdate)
        {
            // Goes through the real menu command so the wizard is built as the app builds it;
            // Subscribe is what runs each command.
            var menu = TestApp.OpenMainWindow();
            menu.NextOnPageCommand.Execute().Subscribe();
            // The first stage's IsNewUpdate flag picks the next stage before NextStageCommand
            // moves on.
            var wizard = (MainGuardantUpdateViewModel)menu.CurrentViewModel;
            ((FirstStageViewModel)wizard.CurrentStage).IsNewUpdate = isNewUpdate;
            wizard.NextStageCommand.Execute().Subscribe();
            return wizard;
        }

        [AvaloniaFact]
        public void FirstStageOpensTheNewUpdateOrTheContinueStage()
        {
            Assert.IsType<NewUpdateStageViewModel>(OpenWizard(true).CurrentStage);

            var wizard = OpenWizard(false);
            Assert.IsType<ContinueUpdatingStageViewModel>(wizard.CurrentStage);
            wizard.PrevStageCommand.Execute().Subscribe();
            Assert.IsType<FirstStageViewModel>(wizard.CurrentStage);
        }

        [AvaloniaFact]
        public void NewUpdateShowsTheKeysRequestOrTheKeysError()
        {
            var stage = (NewUpdateStageViewModel)OpenWizard(true).CurrentStage;
            // The stage fills itself asynchronously after construction, so the test polls until
            // IsUpdating drops.
            TestApp.WaitUntil(() => !stage.IsUpdating);
            // ResultText is JSON whose DongleId must equal the key id set in the environment.
            Assert.Equal(KeyId, JsonSerializer.Deserialize<NumberQuestion>(stage.ResultText).DongleId);
            Assert.True(stage.CanNext);

            // Without the variable, the same flow must end in the key-not-found error, an empty
            // result and Next disabled.
            Environment.SetEnvironmentVariable(GuardantUpdate.KeyIdVariable, null);
            stage = (NewUpdateStageViewModel)OpenWizard(true).CurrentStage;
            TestApp.WaitUntil(() => !stage.IsUpdating);
            Assert.Contains("Ключ не найден", stage.ErrorText);
            Assert.Equal("", stage.ResultText);
            Assert.False(stage.CanNext);
        }

        [AvaloniaFact]
        public void ContinueTakesTheAnswerOnToTheFinishStage()
        {
            var wizard = OpenWizard(false);
            ((ContinueUpdatingStageViewModel)wizard.CurrentStage).ResultText = "AQIDBA==";
            // A valid base64 answer enables Next, so the command moves on to the finish stage.
            wizard.NextStageCommand.Execute().Subscribe();
            Assert.IsType<FinishUpdatingStageViewModel>(wizard.CurrentStage);
        }

        [AvaloniaFact]
        public void ContinueAcceptsOnlyNonBlankBase64()
        {
            // Built directly with no previous stage, since only its validation is under test.
            var stage = new ContinueUpdatingStageViewModel(null);

            // Blank input disables Next without an error; invalid base64 disables it with a
            // corruption message; valid base64 enables it and clears the error.
            stage.ResultText = "  ";
            Assert.False(stage.CanNext);
            Assert.Equal("", stage.ErrorText);

            stage.ResultText = "abc!";
            Assert.False(stage.CanNext);
            Assert.StartsWith("Ответ поврежден", stage.ErrorText);

            stage.ResultText = "AQIDBA==";
            Assert.True(stage.CanNext);
            Assert.Equal("", stage.ErrorText);
        }

        [AvaloniaFact]
        public void FinishShowsTheKeysRefusalAsTheLastStage()
        {
            var wizard = OpenWizard(false);
            ((ContinueUpdatingStageViewModel)wizard.CurrentStage).ResultText = "AQIDBA==";
            wizard.NextStageCommand.Execute().Subscribe();
            var stage = (FinishUpdatingStageViewModel)wizard.CurrentStage;
            var changedOffTheUiThread = false;
            // Records whether any property change is raised off the UI thread.
            stage.PropertyChanged += (_, _) => changedOffTheUiThread |= !Dispatcher.UIThread.CheckAccess();

            // Waits for both the error and the end of the update, since the finish stage starts
            // its work on its own.
            TestApp.WaitUntil(() => stage.ErrorText != "" && !stage.IsUpdating);
            Assert.Contains("не может проверить", stage.ErrorText);
            Assert.Equal("", stage.ResultText);
            Assert.True(stage.IsLastStage);

            // The update runs on a worker thread, as the stage starts it; the bound values change
            // on the UI thread only.
            Task.Run(() => stage.UpdateAsync("AQIDBA==")).Wait();
            // Runs the jobs the worker posted to the UI thread, so their property changes are
            // raised before the check.
            Dispatcher.UIThread.RunJobs();
            Assert.False(changedOffTheUiThread);
        }
    }
}
