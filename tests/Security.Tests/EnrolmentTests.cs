using UserManager.ViewModel;
using Xunit;

namespace Security.Tests
{
    // The app logged in (as its connection screens do it) to the SQL stand-in; the user's saved connections are put back afterwards.
    public class LoggedInApp : IAsyncLifetime
    {
        public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LiveRegister", "UserManager", "connections.json");
        private readonly LiveRegisterServer.Server server = new LiveRegisterServer.Server();
        private string? savedSettings;
        public UserManagerViewModel App { get; private set; } = null!;

        public static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
            Assert.True(done());
        }

        public async Task InitializeAsync()
        {
            savedSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            File.Delete(SettingsFile);
            int port = server.Start();
            App = new UserManagerViewModel();
            var select = App.LoginViewModel!;
            select.AddConnectionCommand.Execute(null);
            var c = App.NewLoginViewModel!;
            c.Server = "127.0.0.1," + port;
            c.Database = "LiveRegister";
            c.SelectedSecurity = c.SecuritySettings[1];
            c.User = "lradmin";
            c.Password = "Passw0rd!";
            c.SaveDBCommand.Execute(null);
            await Until(() => App.NewLoginViewModel == null);
            select.LoginCommand.Execute(null);
            await Until(() => App.LoginViewModel == null && App.SearchResults.Count > 0);
        }

        public Task DisposeAsync()
        {
            server.Dispose();
            if (savedSettings == null) File.Delete(SettingsFile);
            else File.WriteAllText(SettingsFile, savedSettings);
            return Task.CompletedTask;
        }
    }

    [Collection("LiveRegisterDb")]
    public class EnrolmentTests : IClassFixture<LoggedInApp>
    {
        private readonly UserManagerViewModel um;

        public EnrolmentTests(LoggedInApp app) { um = app.App; }

        private async Task<EditPersonViewModel> SelectAsync(int studentId)
        {
            um.SelectedPerson = um.SearchResults.First(p => p.IsStudent && p.Id == studentId);
            await LoggedInApp.Until(() => um.EditPanelViewModel == um.SelectedPerson.EditViewModel && um.SelectedPerson.EditViewModel!.IsExistingPerson);
            return um.SelectedPerson.EditViewModel!;
        }

        [Fact]
        public void SavedConnectionKeepsThePasswordEncrypted()
        {
            Assert.DoesNotContain("Passw0rd!", File.ReadAllText(LoggedInApp.SettingsFile));
            Assert.Equal("Passw0rd!", new SelectConnectionViewModel(um).AvailableConnections!.Single().Password);
        }

        [Fact]
        public async Task EnrolVerifyAndIdentifyStopAtTheEnginesLicenceChecks()
        {
            var person = await SelectAsync(1);
            Assert.True(person.BioConsent && person.FPrints.IsEnrolled);
            foreach (var command in new[] { um.EnrolCommand, um.VerifyCommand, um.IdentifyCommand })
            {
                command.Execute(null);
                await LoggedInApp.Until(() => um.EnrolmentPanel?.CanClose == true);
                Assert.Equal(new[] { "Failed To Obtain Licence (VF)", "Failed To Obtain Licence (FC)", "Failed To Obtain Licence (IV)", "Invalid license." },
                    um.EnrolmentPanel!.Instructions.Select(i => i.Name));
                um.EnrolmentPanel.CloseCommand.Execute(null);
                Assert.Null(um.EnrolmentPanel);
            }
        }

        [Fact]
        public async Task EnrolWithoutConsentIsRefused()
        {
            var person = await SelectAsync(2);
            Assert.False(person.BioConsent || um.EnrolCommand.CanExecute(null));
            var panel = new EnrolmentViewModel(um, person, EnrolmentViewModel.EnrolAction);
            await panel.ProcessAsync();
            Assert.True(panel.CanClose);
            Assert.Equal("No Consent Has Been Provided", panel.Instructions.Single().Name);
        }
    }
}
