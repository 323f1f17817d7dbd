/*
 * Shows a custom field's label and value as read-only properties, reading both from the wrapped
 * field on each access rather than copying them.
 */
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace UserManager.ViewModel
{
    public class CustomFieldViewModel : ViewModelBase
    {
        private Model.CustomField _field;

        public string Label
        {
            get { return _field.Label; }
        }

        public string Value
        {
            get { return _field.Value; }
        }

        public CustomFieldViewModel(Model.CustomField field)
        {
            _field = field;
        }

    }
}
