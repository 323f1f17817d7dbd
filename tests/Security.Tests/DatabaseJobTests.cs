/*
 * Runs the main window's database jobs end to end. Each test starts a LiveRegister server
 * in-process and builds a UserManagerViewModel on TestApp's UI thread, mostly through LoggedIn. It
 * then acts as a user would, by setting selections, executing commands and answering message
 * boxes. The helpers turn actions into waits: Choose waits for the server-busy flag to clear,
 * Panel and Open wait for the edit panel to show the wanted view model, and Warning waits for a
 * message box. Commands finish asynchronously, so each assertion follows an Until wait rather than
 * running straight after Execute. Expected names and values are those of the server's seed data.
 */
using UserManager.Model;
using UserManager.ViewModel;
using Xunit;
using static Security.Tests.TestApp;

namespace Security.Tests
{
    // The jobs of the main window on the LiveRegister stand-in (fresh for each test), driven through UserManagerViewModel
    [Collection("Database")]
    public class DatabaseJobTests
    {
        /// <summary>
        /// Display names of the two students that the default search lists, in this order. The
        /// bracketed part is the registration group, so renamed or deleted students are compared by
        /// these exact strings.
        /// </summary>
        const string Amelia = "Amelia Adams (7A)", Ben = "Ben Brown (8B)";

        /// <summary>
        /// Reads FilteredSearchResults, the rows left after the text filter, and keeps their order,
        /// so callers can compare exact sequences.
        /// </summary>
        static string[] Names(UserManagerViewModel um) => um.FilteredSearchResults.Select(p => p.DisplayName).ToArray();

        /// <summary>
        /// The choice is expected to start a search, and waiting for IsServerBusy to fall means the
        /// results are filled before the caller asserts. If the choice never makes the view model
        /// busy, Until finds the condition already true and the wait ends at once.
        /// </summary>
        static async Task Choose(UserManagerViewModel um, Action choice)
        {
            choice();
            await Until(um, () => !um.IsServerBusy);
        }

        /// <summary>
        /// Picks a person type by its Id through the type's SelectCommand and then waits as Choose
        /// does. First throws if no type has that Id.
        /// </summary>
        static Task ChooseType(UserManagerViewModel um, string id) => Choose(um, () => um.AvailablePersonTypes.First(t => t.Id == id).SelectCommand.Execute(null));

        /// <summary>
        /// Polls until the edit panel is a T and then casts it. If another panel stays on top,
        /// Until fails the test at its timeout, so the cast never throws.
        /// </summary>
        static async Task<T> Panel<T>(UserManagerViewModel um) where T : ViewModelBase
        {
            await Until(um, () => um.EditPanelViewModel is T);
            return (T)um.EditPanelViewModel!;
        }

        /// <summary>
        /// Selecting a row opens its edit panel. The wait compares against that row's own
        /// EditViewModel, so a panel left open by an earlier step can't satisfy it. First throws if
        /// no row has the name, and the cast throws if the person is not a T.
        /// </summary>
        static async Task<T> Open<T>(UserManagerViewModel um, string name) where T : EditPersonViewModel
        {
            var row = um.FilteredSearchResults.First(p => p.DisplayName == name);
            um.SelectedPerson = row;
            await Until(um, () => um.EditPanelViewModel != null && um.EditPanelViewModel == row.EditViewModel);
            return (T)row.EditViewModel!;
        }

        // A new search makes new result rows, so the person is read again from the database
        static async Task<T> Reopen<T>(UserManagerViewModel um, string name) where T : EditPersonViewModel
        {
            // Any filter other than the current one is taken, so at least two must exist and the
            // person must be listed under the new one, or Open's First throws. The view model
            // returned is a fresh load, not the one edited before.
            await Choose(um, () => um.SelectedActiveFilter = um.ActiveFilters.First(f => f != um.SelectedActiveFilter));
            return await Open<T>(um, name);
        }

        /// <summary>
        /// Expects a question box to be showing already, because it doesn't wait. Pressing Yes runs
        /// the confirmed action, and the message is then read from the same box object for the
        /// caller to check.
        /// </summary>
        static string Confirm(UserManagerViewModel um)
        {
            var box = um.MessageBoxViewModel!;
            Assert.True(box.ShowQuestionIcon);
            box.YesCommand.Execute(null);
            return box.Message;
        }

        /// <summary>
        /// Waits for any message box, dismisses it with OK and returns its text. It doesn't check
        /// the icon, so any box with an OK button passes through it.
        /// </summary>
        static async Task<string> Warning(UserManagerViewModel um)
        {
            await Until(um, () => um.MessageBoxViewModel != null);
            var box = um.MessageBoxViewModel!;
            box.OKCommand.Execute(null);
            return box.Message;
        }

        /// <summary>
        /// Uses OnUiThread rather than LoggedIn, because this test supplies its own seed and its
        /// own saved connections.
        /// </summary>
        [Fact]
        public Task LogInRefusesAWrongPasswordOrAUserWithoutAccess() => OnUiThread(async () =>
        {
            // The seed is copied to a temporary file, so a guest login can be added without
            // touching the embedded resource.
            string seed = Path.GetTempFileName();
            // The Replace inserts the guest login as the first entry of the Logins array. It
            // relies on the seed containing the exact text "Logins":[ with no space.
            using (var s = new StreamReader(typeof(LiveRegisterServer.Server).Assembly.GetManifestResourceStream("seed.json")!))
                File.WriteAllText(seed, s.ReadToEnd().Replace("\"Logins\":[", "\"Logins\":[{\"Login\":\"guest\",\"Password\":\"guest\"},"));
            using var server = new LiveRegisterServer.Server(seed);
            // Start returns the port the server listens on. The address joins host and port with a
            // comma, the same form AddConnection uses.
            string address = "127.0.0.1," + server.Start();
            // Three saved connections in order: the admin user with a wrong password, a guest who
            // can log in to the database but not the User Manager, and the admin user with the
            // right password. The loop below uses indexes 0 and 1.
            LiveRegisterDb.Server.SaveConnections(new[] { ("lradmin", "wrong"), ("guest", "guest"), ("lradmin", "Passw0rd!") }
                .Select(c => new ConnectionDetails { Server = address, Database = "LiveRegister", User = c.Item1, Password = c.Item2 }).ToList(), 0);

            var um = new UserManagerViewModel();
            var select = um.LoginViewModel!;
            foreach (var (i, message) in new[] { (0, "Login failed for user 'lradmin'."), (1, "You do not have permission to use the User Manager") })
            {
                select.SelectedConnection = select.AvailableConnections![i];
                select.LoginCommand.Execute(null);
                Assert.Equal(message, await Warning(um));
                // Neither failure logs the user in, and each leaves only the warning to dismiss.
                Assert.False(um.IsLoggedIn);
            }
            select.SelectedConnection = select.AvailableConnections![2];
            select.LoginCommand.Execute(null);
            await Until(um, () => um.IsLoggedIn);
            // The title ends with the site name from the database, then the logged-in user and
            // their role.
            Assert.EndsWith(" - Riverside Academy (lradmin - Administrator)", um.AppTitle);
            File.Delete(seed);
        });

        [Fact]
        public Task AddConnectionIsTestedFirstAndDeleteRemovesIt() => OnUiThread(async () =>
        {
            using var server = new LiveRegisterServer.Server();
            int port = server.Start();
            var um = new UserManagerViewModel();
            var select = um.LoginViewModel!;
            // Connections saved by earlier tests in the same run stay in the shared
            // application-data folder, so counts are taken relative to this starting number.
            int saved = select.AvailableConnections!.Count;

            // A connection is tested before it is saved. A wrong password brings up the login
            // error and leaves the saved list unchanged.
            await AddConnection(um, port, "lradmin", "wrong");
            Assert.Equal("Login failed for user 'lradmin'.", await Warning(um));
            Assert.Equal(saved, select.AvailableConnections.Count);
            // The failed attempt leaves the new-connection panel open, so it is closed before the
            // next AddConnection opens another.
            um.NewLoginViewModel!.CloseDBCommand.Execute(null);

            await AddConnection(um, port, "lradmin", "Passw0rd!");
            var added = select.SelectedConnection!;
            // A working connection closes the panel and is added and selected, with its site name
            // read from the database.
            Assert.Null(um.NewLoginViewModel);
            Assert.Equal(saved + 1, select.AvailableConnections.Count);
            Assert.Equal(("127.0.0.1," + port, "LiveRegister", "lradmin", "Riverside Academy"), (added.Server, added.Database, added.User, added.SiteName));

            // Deleting asks first. After Yes, the selected connection is gone and the delete
            // command can no longer run.
            select.DeleteConnectionCommand.Execute(null);
            Assert.Equal("Are you sure you want to delete the selected connection?", Confirm(um));
            Assert.DoesNotContain(added, select.AvailableConnections);
            Assert.False(select.DeleteConnectionCommand.CanExecute(null));
        });

        [Fact]
        public Task SearchShowsThePeopleOfTheChosenTypeFilterAndActivity() => LoggedIn(async um =>
        {
            // Defaults after login are students, no entity filter, and active people only.
            Assert.Equal(("Students", "All", "Active"), (um.SelectedPersonType!.ProperNames, um.SelectedFilterEntityType!.Name, um.SelectedActiveFilter!.Name));
            Assert.Equal(new[] { Amelia, Ben }, Names(um));
            // Any also lists people who have left, who show Left in place of a group.
            await Choose(um, () => um.SelectedActiveFilter = um.ActiveFilters.First(f => f.Name == "Any"));
            Assert.Equal(new[] { Amelia, Ben, "Chloe Clark (Left)" }, Names(um));
            await Choose(um, () => um.SelectedFilterEntityType = um.AvailableFilterEntityTypes.First(t => t.Name == "Registration Group"));
            // Choosing Registration Group fills the entity list, and picking its second entry
            // narrows the results to the second student.
            Assert.Equal(new[] { "7A : JSM", "8B : JD" }, um.AvailableFilterEntities.Select(e => e.Name));
            await Choose(um, () => um.SelectedFilterEntity = um.AvailableFilterEntities[1]);
            Assert.Equal(new[] { Ben }, Names(um));
            // Switching the person type reruns the search, and the staff and visitor lists come
            // out in these orders.
            await ChooseType(um, "T");
            Assert.Equal(new[] { "Mrs Jane Doe", "Mr John Smith" }, Names(um));
            await ChooseType(um, "V");
            Assert.Equal(new[] { "Mr Victor Vance" }, Names(um));
        });

        [Fact]
        public Task OpeningAPersonShowsTheirDetails() => LoggedIn(async um =>
        {
            // Each Open waits for the person's details to load from the database, and the expected
            // values are those in the seed.
            var s = await Open<EditStudentViewModel>(um, Amelia);
            Assert.Equal(("1234", "A1B2C3D4", "aadams", "S1001", "Year 7", "7A", "Female"), (s.Pin, s.Card1, s.Username, s.MISId, s.Year.Name, s.RegGroup.Name, s.Gender.Name));
            // BioDescription holds the enrolment date and time. The first custom field comes back
            // with both its label and its value.
            Assert.Equal(("10/09/2024 at 09:15", "Medical Notes", "Asthma inhaler"), (s.BioDescription, s.CustomFields[0].Label, s.CustomFields[0].Value));
            await ChooseType(um, "T");
            var t = await Open<EditStaffViewModel>(um, "Mr John Smith");
            Assert.Equal(("4321", "j.smith@riverside.example", "Teaching Staff", "Administrator"), (t.Pin, t.EmailAddress, t.StaffType.Name, t.UserModulePermission.Name));
            await ChooseType(um, "V");
            var v = await Open<EditVisitorViewModel>(um, "Mr Victor Vance");
            Assert.Equal(("654321", "D4E5F6A7", "Acme Ltd", "Contractor", new DateTime(2099, 12, 31)), (v.Pin, v.Card1, v.Organisation, v.VisitorType.Name, v.ValidTo));
            // Filling in details from the database leaves all three panels clean, even after later
            // panels were opened over them.
            Assert.False(s.IsDirty || t.IsDirty || v.IsDirty);
        });

        [Fact]
        public Task NewPeopleOfEachTypeAreSavedAndFoundBySearch() => LoggedIn(async um =>
        {
            // The text filter stays set across type changes, so each list starts empty until the
            // new person is saved.
            um.EnteredFilterString = "Zed";
            foreach (string type in new[] { "S", "T", "V" })
            {
                await ChooseType(um, type);
                Assert.Empty(Names(um));
                // AddUserCommand opens a blank edit panel of the current type. Using dynamic lets
                // the same lines set names on the student, staff or visitor view model.
                um.AddUserCommand.Execute(null);
                dynamic person = await Panel<EditPersonViewModel>(um);
                person.FirstName = "Zoe";
                person.LastName = "Zed";
                person.SaveCommand.Execute(null);
                // Saving closes the panel. The activity filter is then set to Any, and Choose
                // waits for the server before the list is expected to show the new person.
                await Until(um, () => um.EditPanelViewModel == null);
                await Choose(um, () => um.SelectedActiveFilter = um.ActiveFilters.First(f => f.Name == "Any"));
                Assert.Equal(new[] { "Zoe Zed" }, Names(um));
            }
        });

        [Fact]
        public Task EditAndSaveRefusesADuplicatePinOrCard() => LoggedIn(async um =>
        {
            var s = await Open<EditStudentViewModel>(um, Amelia);
            // The first try keeps the student's own card but takes a pin held by someone else. The
            // second takes a free pin but a card already in use. Each save is refused with a
            // warning, and the panel stays dirty.
            foreach (var (pin, card, message) in new[] { ("2345", "A1B2C3D4", "Pin '2345' is not unique"), ("9876", "B2C3D4E5", "Card Number 'B2C3D4E5' is not unique") })
            {
                (s.Pin, s.Card1) = (pin, card);
                s.SaveCommand.Execute(null);
                Assert.Equal(message, await Warning(um));
                Assert.True(s.IsDirty);
            }
            (s.Card1, s.LastName) = ("E5F6A7B8", "Adams-Smith");
            s.SaveCommand.Execute(null);
            await Until(um, () => !s.IsDirty);
            Assert.Equal(new[] { "Amelia Adams-Smith (7A)", Ben }, Names(um));
            // Reading the student again from the database shows that the pin from the second try
            // was saved along with the new card.
            s = await Reopen<EditStudentViewModel>(um, "Amelia Adams-Smith (7A)");
            Assert.Equal(("9876", "E5F6A7B8"), (s.Pin, s.Card1));
        });

        [Fact]
        public Task DeletingAPersonRemovesThemFromTheResults() => LoggedIn(async um =>
        {
            await Open<EditStudentViewModel>(um, Ben);
            um.DeleteUserCommand.Execute(null);
            // The question names the student as the row shows them. The row goes only after Yes
            // and the server's reply, so the list is polled.
            Assert.Equal("Are you sure you want to delete the student " + Ben + "?\r\n\r\nThis action cannot be reversed", Confirm(um));
            await Until(um, () => Names(um).SequenceEqual(new[] { Amelia }));
        });

        [Fact]
        public Task NewPinFillsInAFreePin() => LoggedIn(async um =>
        {
            var s = await Open<EditStudentViewModel>(um, Amelia);
            s.NewPinCommand.Execute(null);
            // The new pin is filled in asynchronously, so the test waits for it to differ from the
            // old one.
            await Until(um, () => s.Pin != "1234");
            // A free pin has four digits and isn't either of the other pins checked here. Setting
            // it marks the panel dirty.
            Assert.Matches("^[0-9]{4}$", s.Pin);
            Assert.DoesNotContain(s.Pin, new[] { "2345", "3456" });
            Assert.True(s.IsDirty);
        });

        [Fact]
        public Task FindIdsListsWhoUsesAnIdAndOpensThem() => LoggedIn(async um =>
        {
            var s = await Open<EditStudentViewModel>(um, Amelia);
            // Each find command opens a FindIdsViewModel over the student panel. It is titled with
            // the kind of id and its value, and lists only that student. PreviousEditPanel returns
            // to the student before the next find.
            foreach (var (find, title) in new[] { (s.FindPinCommand, "Student Pin: 1234"), (s.FindUsernameCommand, "Username: aadams"), (s.FindMISIdCommand, "Student MIS Id: S1001") })
            {
                find.Execute(null);
                var found = await Panel<FindIdsViewModel>(um);
                Assert.Equal(title, found.ProcessSubTitle);
                Assert.Equal(Amelia, Assert.Single(found.People).DisplayName);
                um.PreviousEditPanel();
            }
            // Finding by card uses the value typed in, still unsaved, which here belongs to a
            // visitor. That result's edit command opens the visitor's panel.
            s.Card1 = "D4E5F6A7";
            s.FindCard1Command.Execute(null);
            var card = await Panel<FindIdsViewModel>(um);
            Assert.Single(card.People).EditPersonCommand.Execute(null);
            Assert.Equal("Mr Victor Vance", (await Panel<EditVisitorViewModel>(um)).DisplayName);
        });

        [Fact]
        public Task BiometricConsentCanBeAddedAndRemoved() => LoggedIn(async um =>
        {
            var b = await Open<EditStudentViewModel>(um, Ben);
            // Without consent, only adding consent is possible. Once consent is given but no
            // prints are held, the student shows as not enrolled and only removal is possible.
            Assert.Equal(("No Consent Provided", true, false), (b.BioDescription, b.CanAddConsent, b.CanDeleteConsent));
            b.AddConsentCommand.Execute(null);
            Assert.Equal("Are you sure you want to add biometric consent for this student?", Confirm(um));
            await Until(um, () => b.CanDeleteConsent);
            // Each Reopen reads the student again from the database, to show the change was saved
            // and not just shown in the panel.
            b = await Reopen<EditStudentViewModel>(um, Ben);
            Assert.Equal(("Not Enrolled", false, true), (b.BioDescription, b.CanAddConsent, b.CanDeleteConsent));
            b.DeleteConsentCommand.Execute(null);
            Assert.Equal("Are you sure you want to remove biometric consent for this student?", Confirm(um));
            await Until(um, () => b.CanAddConsent);
            b = await Reopen<EditStudentViewModel>(um, Ben);
            Assert.Equal(("No Consent Provided", true, false), (b.BioDescription, b.CanAddConsent, b.CanDeleteConsent));
        });

        [Fact]
        public Task DeletingBiometricDataLeavesThePersonNotEnrolled() => LoggedIn(async um =>
        {
            var s = await Open<EditStudentViewModel>(um, Amelia);
            // The first student has biometric data, so deleting is allowed. Afterwards the delete
            // is disabled and the description falls back to not enrolled.
            Assert.True(s.CanDeleteBio);
            s.DeleteBioCommand.Execute(null);
            Assert.Equal("Are you sure you want to delete the biometric data for Amelia Adams?\r\n\r\nThis action cannot be reversed.", Confirm(um));
            await Until(um, () => !s.CanDeleteBio);
            Assert.Equal("Not Enrolled", s.BioDescription);
        });

        [Fact]
        public Task BiometricAuditReportListsEnrolmentsAndConsent() => LoggedIn(async um =>
        {
            (await Open<EditStudentViewModel>(um, Amelia)).ViewBioAuditReportCommand.Execute(null);
            var report = await Panel<BioAuditReportViewModel>(um);
            Assert.Equal("Student : " + Amelia, report.ProcessSubTitle);
            // Entries come newest first, each formatted as date, action and the user who made the
            // change.
            Assert.Equal(new[] { "10/09/2024 Enrolled VF Template lradmin", "01/09/2024 Consent Provided lradmin" },
                report.AuditEntries.Select(e => $"{e.ModifiedOn:dd/MM/yyyy} {e.Action} {e.ActionedBy}"));
        });

        [Fact]
        public Task CardHistoryByPersonAndByCard() => LoggedIn(async um =>
        {
            (await Open<EditStudentViewModel>(um, Amelia)).ViewCardHistoryReportCommand.Execute(null);
            var byPerson = await Panel<CardHistoryByPersonReportViewModel>(um);
            // The current card has no revocation date and is shown with a dash. The older card has
            // both dates.
            Assert.Equal(new[] { "A1B2C3D4 01/09/2024 00:00:00 -", "99AA88BB 01/09/2023 00:00:00 31/08/2024 00:00:00" },
                byPerson.ReportEntries.Select(e => $"{e.Card} {e.IssuedOn} {e.RevokedOn}"));
            // Opening the older card's history gives a by-card report that has that card's single
            // holder.
            byPerson.ReportEntries[1].ViewCardHistoryReportCommand.Execute(null);
            var byCard = await Panel<CardHistoryByCardReportViewModel>(um);
            Assert.Equal(("Card: 99AA88BB", "Student: " + Amelia), (byCard.ProcessSubTitle, Assert.Single(byCard.ReportEntries).Person));

            // FindCardCommand opens a card-entry dialog. Running its command closes the dialog and
            // shows the history of the card typed, here a visitor's, so the panel is read through
            // the CardHistoryReportViewModel type.
            um.FindCardCommand.Execute(null);
            var find = um.FindCardView!;
            find.FindCard = "D4E5F6A7";
            find.FindCardCommand.Execute(null);
            await Until(um, () => um.FindCardView == null);
            Assert.Equal("Visitor: Mr Victor Vance", Assert.Single(((CardHistoryReportViewModel)um.EditPanelViewModel!).ReportEntries).Person);
        });

        [Fact]
        public Task VisitorTypeCanBeCreatedAndRenamed() => LoggedIn(async um =>
        {
            await ChooseType(um, "V");
            var v = await Open<EditVisitorViewModel>(um, "Mr Victor Vance");
            // Creating a type with no description is refused with a warning. Once described,
            // saving returns to the visitor, whose selected type becomes the new one.
            v.AddVisitorTypeCommand.Execute(null);
            var create = await Panel<EditVisitorTypeViewModel>(um);
            Assert.Equal("Create Visitor Type", create.ProcessTitle);
            create.SaveCommand.Execute(null);
            Assert.Equal("Please enter a description for the visitor type", await Warning(um));
            create.Description = "Governor";
            create.SaveCommand.Execute(null);
            await Until(um, () => um.EditPanelViewModel == v);
            Assert.Equal("Governor", v.VisitorType.Name);

            // A rename panel is built directly with the selected type's id and pushed with
            // AddEditPanel, which loads its current description.
            var rename = new EditVisitorTypeViewModel(um, v, new VisitorTypeDetails { TypeId = int.Parse(v.VisitorType.Id) });
            await um.AddEditPanel(rename);
            Assert.Equal(("Edit Visitor Type", "Governor"), (rename.ProcessTitle, rename.Description));
            rename.Description = "Governors";
            rename.SaveCommand.Execute(null);
            await Until(um, () => um.EditPanelViewModel == v);
            // After the rename, the visitor's list holds the new name in this order and the
            // selection follows it. Saving the visitor makes the search row show the new name too.
            Assert.Equal(new[] { "Unspecified", "Contractor", "Governors", "Parent", "Supply Teacher" }, v.VisitorTypes.Select(t => t.Name));
            Assert.Equal("Governors", v.VisitorType.Name);
            v.SaveCommand.Execute(null);
            await Until(um, () => !v.IsDirty);
            Assert.Equal("Governors", um.FilteredSearchResults.Single().VisitorType);
        });

        [Fact]
        public Task RefreshShowsChangesMadeElsewhereAndKeepsTheChoices() => LoggedIn(async um =>
        {
            await ChooseType(um, "V");
            // Visitors are narrowed to the Contractor type before anything changes outside the
            // window.
            await Choose(um, () => um.SelectedFilterEntityType = um.AvailableFilterEntityTypes.First(t => t.Name == "Type"));
            await Choose(um, () => um.SelectedFilterEntity = um.AvailableFilterEntities.First(e => e.Name == "Contractor"));
            Assert.Equal(new[] { "Mr Victor Vance" }, Names(um));

            // Another user adds a visitor type and a contractor
            Assert.True((await LiveRegisterDb.Server.SaveAsync(new VisitorTypeDetails { Description = "Governor" })).Success);
            // These saves go straight to LiveRegisterDb.Server rather than through the view model,
            // so the window sees them only after Refresh.
            var contractor = new VisitorDetails(new PersonPreview(0, "V")) { FirstName = "Una", LastName = "Unwin", Organisation = "Ltd", Active = "Y", VisitorTypeId = 1 };
            Assert.True((await LiveRegisterDb.Server.SavePersonAsync(contractor)).Success);

            // Refresh reloads the entity list, which now includes the new type, and reruns the
            // search while keeping the chosen filter type and entity.
            um.RefreshCommand!.Execute(null);
            await Until(um, () => !um.IsServerBusy);
            Assert.Contains("Governor", um.AvailableFilterEntities.Select(e => e.Name));
            Assert.Equal(("Type", "Contractor"), (um.SelectedFilterEntityType!.Name, um.SelectedFilterEntity!.Name));
            Assert.Equal(new[] { "Una Unwin", "Mr Victor Vance" }, Names(um));

            // An organisation whose name ends another's ("Acme Ltd") is kept as it is
            await Choose(um, () => um.SelectedFilterEntityType = um.AvailableFilterEntityTypes.First(t => t.Name == "Organisation"));
            // Choosing the Ltd organisation and then refreshing keeps that exact entity selected,
            // and the list shows only the new contractor.
            await Choose(um, () => um.SelectedFilterEntity = um.AvailableFilterEntities.First(e => e.Name == "Ltd"));
            um.RefreshCommand!.Execute(null);
            await Until(um, () => !um.IsServerBusy);
            Assert.Equal(("Organisation", "Ltd"), (um.SelectedFilterEntityType!.Name, um.SelectedFilterEntity!.Name));
            Assert.Equal(new[] { "Una Unwin" }, Names(um));
        });
    }
}
