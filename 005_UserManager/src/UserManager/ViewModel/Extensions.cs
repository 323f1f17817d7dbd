/*
 * Helpers shared by the view models. They test whether an edited value differs from a stored one,
 * find an entity view model by id in an observable collection, put a placeholder in place of a
 * blank string, and decode raw bytes into a frozen bitmap. The methods keep no state. The int?
 * Select overload converts its id and calls the string overload, and the one-argument
 * ToNotSetString calls the two-argument one.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public static class ViewModelExtensions
    {
        public static bool PropertyChanged(this int? origVal, string? newVal)
        {
            // A null original with empty new text counts as unchanged, and a blank on only one
            // side counts as changed. Otherwise the number's text is compared with the new text.
            // For example, 5 against "5" gives false, and null against "7" gives true.
            if (!origVal.HasValue && newVal.Equals(""))
                return false;

            if (!origVal.HasValue || newVal.Equals(""))
                return true;

            return !origVal.Value.ToString().Equals(newVal, StringComparison.CurrentCultureIgnoreCase);
        }
        public static bool PropertyChanged(this int origVal, string newVal)
        {
            return !origVal.ToString().Equals(newVal, StringComparison.CurrentCultureIgnoreCase);
        }
        public static bool PropertyChanged(this bool origVal, bool newVal)
        {
            return !origVal.Equals(newVal);
        }
        public static bool PropertyChanged(this DateTime origVal, DateTime newVal)
        {
            // Only calendar dates are compared, so 10:00 and 18:00 on the same day give false.
            return !origVal.Date.Equals(newVal.Date);
        }
        public static bool PropertyChanged(this string origVal, string newVal)
        {
            // A null or empty original with empty new text counts as unchanged. A null original,
            // or empty new text, counts as changed. Otherwise the comparison ignores case in the
            // current culture, so "smith" to "Smith" is not a change.
            if (string.IsNullOrEmpty(origVal) && newVal.Equals(""))
                return false;

            if (origVal == null || newVal.Equals(""))
                return true;

            return !origVal.Equals(newVal, StringComparison.CurrentCultureIgnoreCase);
        }
        public static EntityBaseViewModel Select(this ObservableCollectionEx<EntityBaseViewModel> collection, string entityId)
        {
            foreach (var entityBase in collection)
            {
                // An entry with an empty Id matches a null or empty entityId. Any other entry
                // needs an exact, case-sensitive Id match. The first match is returned.
                if (entityBase.Id.Equals("") && (entityId == null || entityId == ""))
                    return entityBase;

                if (!entityBase.Id.Equals("") && entityId != null && entityId != "" && entityBase.Id.Equals(entityId))
                    return entityBase;
            }
            return null;
        }
        public static EntityBaseViewModel Select(this ObservableCollectionEx<EntityBaseViewModel> collection, int? entityId)
        {
            // A missing id stays null, so the lookup finds the entry whose Id is empty.
            string entityIdStr = null;
            if (entityId.HasValue)
                entityIdStr = entityId.ToString();

            return Select(collection, entityIdStr);
        }
        public static FilterEntityTypeViewModel? Select(this ObservableCollectionEx<FilterEntityTypeViewModel> collection, string entityId)
        {
            foreach (var entityBase in collection)
            {
                // The first entry whose Id equals entityId is returned, or null if none does.
                if (entityBase.Id.Equals(entityId))
                    return entityBase;
            }
            return null;
        }
        public static FilterEntityViewModel? Select(this ObservableCollectionEx<FilterEntityViewModel> collection, string entityId)
        {
            foreach (var entityBase in collection)
            {
                if (entityBase.Id.Equals(entityId))
                    return entityBase;
            }
            return null;
        }
        public static string ToNotSetString(this string option, string value)
        {
            // Both null and zero-length options fall back to value.
            if (option == null)
                return value;

            if (option.Length == 0)
                return value;

            return option;
        }
        public static string ToNotSetString(this string value)
        {
            // Uses "-" as the placeholder, so "" becomes "-".
            return value.ToNotSetString("-");
        }
        public static BitmapImage? LoadBitmapImage(this ViewModelBase viewModel, byte[] imageData)
        {
            // Missing or empty data gives null without creating a decoder.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            try
            {
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad reads all pixels during EndInit, so the stream can be disposed at the
                    // end of the using block while the image stays usable.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // Freezing makes the bitmap immutable, so threads other than the one that created
                // it can use it.
                image.Freeze();
            }
            catch(Exception ex)
            {
                // Any failure while decoding returns null instead of a partly built image.
                image = null;
            }
            return image;
        }
    }
}
