/*
 * Exercises the biometric side of the main window: enrol, verify and identify, refusing enrolment
 * without consent, and opening the reader, plus reading back a saved connection. Select looks in
 * SearchResults rather than the filtered list. It then waits until the student's own panel has
 * loaded from the database, shown by IsExistingPerson.
 */
using UserManager.Model;
using UserManager.ViewModel;
using Xunit;
using static Security.Tests.TestApp;

namespace Security.Tests
{
    // Enrol, verify and identify from the main window, on the LiveRegister stand-in and the device and engine stand-ins
    [Collection("Database")]
    public class EnrolmentTests
    {
        static async Task<EditPersonViewModel> Select(UserManagerViewModel um, int studentId)
        {
            um.SelectedPerson = um.SearchResults.First(p => p.IsStudent && p.Id == studentId);
            await Until(um, () => um.EditPanelViewModel == um.SelectedPerson.EditViewModel && um.SelectedPerson.EditViewModel!.IsExistingPerson);
            return um.SelectedPerson.EditViewModel!;
        }

        [Fact]
        public Task SavedConnectionKeepsThePasswordEncrypted() => LoggedIn(um =>
        {
            // TestApp points the application-data folder at a temporary one, so this file holds
            // only this run's connections. The password must not appear in it as typed, yet a new
            // SelectConnectionViewModel reads it back.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LiveRegister", "UserManager", "connections.json");
            Assert.DoesNotContain("Passw0rd!", File.ReadAllText(file));
            Assert.Contains(new SelectConnectionViewModel(um).AvailableConnections!, c => c.User == "lradmin" && c.Password == "Passw0rd!");
            return Task.CompletedTask;
        });

        [Fact]
        public Task EnrolVerifyAndIdentifyStopAtTheEnginesLicenceChecks() => LoggedIn(async um =>
        {
            var person = await Select(um, 1);
            Assert.True(person.BioConsent && person.FPrints.IsEnrolled);
            // Each command opens an enrolment panel that stops at the engine's licence checks and
            // becomes closable. Closing it clears EnrolmentPanel before the next command runs.
            foreach (var command in new[] { um.EnrolCommand, um.VerifyCommand, um.IdentifyCommand })
            {
                command.Execute(null);
                await Until(um, () => um.EnrolmentPanel?.CanClose == true);
                Assert.Equal(new[] { "Failed To Obtain Licence (VF)", "Failed To Obtain Licence (FC)", "Failed To Obtain Licence (IV)", "Invalid license." },
                    um.EnrolmentPanel!.Instructions.Select(i => i.Name));
                um.EnrolmentPanel.CloseCommand.Execute(null);
                Assert.Null(um.EnrolmentPanel);
            }
        });

        [Fact]
        public Task EnrolWithoutConsentIsRefused() => LoggedIn(async um =>
        {
            var person = await Select(um, 2);
            Assert.False(person.BioConsent || um.EnrolCommand.CanExecute(null));
            // EnrolCommand is disabled without consent, so the panel is built and processed
            // directly to see its refusal.
            var panel = new EnrolmentViewModel(um, person, EnrolmentViewModel.EnrolAction);
            await panel.ProcessAsync();
            Assert.True(panel.CanClose);
            Assert.Equal("No Consent Has Been Provided", panel.Instructions.Single().Name);
        });

        [Fact]
        public void ReaderOpenedTwiceStaysOpen()
        {
            var device = new BiometricDevice(new EnrolmentManager());
            Assert.True(device.OpenDevice());
            // A second open also reports success and adds no open error.
            Assert.True(device.OpenDevice());
            Assert.Null(device.GetFPrint());  // no finger within the (zero) capture timeout
            Assert.DoesNotContain("Failed to open device?", device.Errors);
        }
    }
}
