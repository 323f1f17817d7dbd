/*
 * Lists the people matching an id of a given kind, such as username, PIN, card or MIS id, for one
 * person type. The constructor stores the search terms. PopulateAsync runs the server lookup and
 * fills People with preview view models, and the title properties describe the search that was
 * run.
 */
using System;
using System.Threading.Tasks;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class FindIdsViewModel : UserManagerViewModelBase
    {
		/// <summary>
		/// ProcessSubTitle compares the id type against these values, and the id type text also
		/// appears in the titles.
		/// </summary>
		public static readonly string Username = "Username";
		public static readonly string Pin = "Pin";
		public static readonly string Card = "Card";
		public static readonly string MISId = "MIS Id";
		private string _personType { get; set; }
		private string _idType { get; set; }
		private string _id { get; set; }
		public string ProcessTitle => "Find " + _idType;
		public override string ProcessSubTitle => 
			(_idType.Equals(Pin) || _idType.Equals(MISId) ? LiveRegisterDb.Server.PersonTypes.ById(_personType).ProperName + " " : "") + _idType + ": " + _id;
		public string FindDescription => "The following people were found with the specified " + _idType;

        public ObservableCollectionEx<PersonPreviewViewModel> People { get; init; } = new ObservableCollectionEx<PersonPreviewViewModel>();
		public FindIdsViewModel(UserManagerViewModel userManager, string personType, string idType, string id) : base(userManager)
		{
			_personType = personType;
			_idType = idType;
			_id = id;
		}

		/// <summary>
		/// On failure, the server error goes into the result and People is left as it was. A
		/// successful call with a null list returns success with no people added.
		/// </summary>
		public async override Task<LRResult> PopulateAsync()
		{
			var Result = new LRResult();
            var findIdsLR = await LiveRegisterDb.Server.FindIdsAsync(_personType, _idType, _id);
            if (findIdsLR.Success)
            {
                if (findIdsLR.ReturnValue != null)
                {
                    // Notification is switched off while adding, so there is no change
                    // notification per person. It is switched back on once the loop ends.
                    People.SupressNotification = true;
                    foreach (var p in findIdsLR.ReturnValue)
                    {
                        People.Add(new PersonPreviewViewModel(_userManager, p));
                    }
                    People.SupressNotification = false;
                }
            }
            else
                Result.SetError(findIdsLR.Error);

            return Result;
		}
    }
}
