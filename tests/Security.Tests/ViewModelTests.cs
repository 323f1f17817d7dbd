/*
 * Checks window behaviour that needs no server: message boxes, text filtering of search results,
 * the stack of edit panels, and the photo placeholder.
 */
using System.Collections.Specialized;
using UserManager.Model;
using UserManager.ViewModel;
using Xunit;

namespace Security.Tests
{
    // The jobs of the main window that need no database, driven through UserManagerViewModel
    public class ViewModelTests
    {
        [Fact]
        public void MessageBoxInformsAndRunsTheAnswerChosen()
        {
            var um = new UserManagerViewModel();
            um.ShowInfo("Saved");
            var box = um.MessageBoxViewModel!;
            Assert.True(box.ShowInfoIcon && box.ShowOKBtn && !box.ShowYesBtn);
            Assert.Equal("Saved", box.Message);
            box.OKCommand.Execute(null);
            Assert.Null(um.MessageBoxViewModel);

            foreach (bool yes in new[] { true, false })
            {
                string answer = "";
                // The last argument is passed to whichever answer runs, so the answer text ends
                // with 7. Either answer closes the box.
                um.ShowQuestion("Delete?", p => answer = "yes " + p, p => answer = "no " + p, 7);
                box = um.MessageBoxViewModel!;
                Assert.True(box.ShowQuestionIcon && box.ShowYesBtn && box.ShowNoBtn && !box.ShowOKBtn);
                (yes ? box.YesCommand : box.NoCommand).Execute(null);
                Assert.Equal(yes ? "yes 7" : "no 7", answer);
                Assert.Null(um.MessageBoxViewModel);
            }
        }

        [Fact]
        public void SearchResultsAreFilteredByTheEnteredText()
        {
            var um = new UserManagerViewModel();
            foreach (var (id, name) in new[] { (1, "Smith"), (2, "Jones"), (3, "Smithers") })
                um.SearchResults.Add(new PersonPreviewViewModel(um, new PersonPreview(id, "S") { LastName = name, FirstName = "Ann" }));
            var changes = new List<NotifyCollectionChangedAction>();
            um.FilteredSearchResults.CollectionChanged += (s, e) => changes.Add(e.Action);

            // Matching ignores case, so SMITH keeps both Smith and Smithers. The filtered list
            // raises a single Reset rather than one event per row.
            um.EnteredFilterString = "SMITH";
            Assert.Equal(new[] { 1, 3 }, um.FilteredSearchResults.Select(p => p.Id));
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, changes);
            um.FilterSearchResultsCommand.Execute("jon");
            Assert.Equal(new[] { 2 }, um.FilteredSearchResults.Select(p => p.Id));
            // An empty filter shows all three rows again.
            um.FilterSearchResultsCommand.Execute("");
            Assert.Equal(3, um.FilteredSearchResults.Count);
        }

        [Fact]
        public async Task EditPanelsStackAndReopenTheSamePerson()
        {
            var um = new UserManagerViewModel();
            // LoadRequired is off so the panels don't try to load from the server.
            var student = new EditStudentViewModel(um, new PersonPreview(5, "S")) { LoadRequired = false };
            var staff = new EditStaffViewModel(um, new PersonPreview(9, "T")) { LoadRequired = false };
            await um.AddEditPanel(student);
            await um.AddEditPanel(staff);
            Assert.Same(staff, um.EditPanelViewModel);
            Assert.True(um.PreviousEditPanelsExist);

            // Adding a panel for a person already stacked, with the same id and type, brings back
            // the existing student object rather than the new one. Stepping back then passes the
            // staff panel and reaches the student, where no earlier panel remains.
            await um.AddEditPanel(new EditStudentViewModel(um, new PersonPreview(5, "S")) { LoadRequired = false });
            Assert.Same(student, um.EditPanelViewModel);
            um.PreviousEditPanel();
            Assert.Same(staff, um.EditPanelViewModel);
            um.PreviousEditPanel();
            Assert.Same(student, um.EditPanelViewModel);
            Assert.False(um.PreviousEditPanelsExist);

            // A change makes the panel dirty and the window modal. CloseEditPanel still closes it,
            // clearing both the panel and the modal state.
            student.Pin = "1234";
            Assert.True(student.IsDirty && um.IsModal);
            um.CloseEditPanel();
            Assert.False(um.ShowEditPanel || um.IsModal);
            Assert.Null(um.EditPanelViewModel);
        }

        [Fact]
        public void TakePhotoSaysItIsComingSoon()
        {
            var um = new UserManagerViewModel();
            // The command only shows an information box with a placeholder message.
            um.TakePhotoCommand.Execute(null);
            Assert.True(um.MessageBoxViewModel!.ShowInfoIcon);
            Assert.Equal("Coming soon...!", um.MessageBoxViewModel.Message);
        }
    }
}
