/*
 * Adds bulk changes to ObservableCollection that announce themselves with one Reset instead of one
 * event per item. AddRange writes to the inner Items list, which raises nothing, then sends Count,
 * Item[] and Reset through OnReset. SupressNotification blocks both overridden raisers, so edits
 * made while it is set stay silent until clearing it sends that same trio.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace UserManager.ViewModel
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private bool _SupressNotification = false;

        // While set, changes raise no events; clearing it raises one Reset
        public bool SupressNotification
        {
            get => _SupressNotification;
            set
            {
                if (_SupressNotification != value)
                {
                    _SupressNotification = value;
                    if (!value) OnReset();
                }
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            // As with the built-in Add, this throws if called from a CollectionChanged handler
            // while more than one handler is attached.
            CheckReentrancy();
            foreach (T item in items) Items.Add(item);
            OnReset();
        }

        private void OnReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_SupressNotification) base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_SupressNotification) base.OnPropertyChanged(e);
        }
    }
}
