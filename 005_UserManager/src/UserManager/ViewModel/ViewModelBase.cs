/*
 * Base for view models: it raises PropertyChanged, runs callbacks on the context it was created
 * on, and keeps a busy count shared by every instance. StartTask and EndTask move the count and
 * raise a static event. Each view model that called WireBusyEventHandler answers that event by
 * re-raising IsServerBusy and CanExit.
 */
using System.ComponentModel;

namespace UserManager.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The count is static, so one count spans all view models; each StartTask needs a matching
        /// EndTask, or IsServerBusy stays true.
        /// </summary>
        private static int _BusyCount = 0;
        private static event EventHandler? BusyChangedEventHandler;
        private readonly SynchronizationContext? _Context = SynchronizationContext.Current;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ViewModelBase()
        {
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // dataChanged: the user changed data that needs saving
        protected virtual void OnPropertyChanged(string name, bool dataChanged)
        {
            OnPropertyChanged(name);
        }

        protected void OnAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        // Runs the callback on the context the view model was made on (the UI thread), inline when there is none
        protected void SyncContext(SendOrPostCallback callback, object? state)
        {
            if (_Context == null) callback(state);
            else _Context.Send(callback, state);
        }

        public bool IsServerBusy => Volatile.Read(ref _BusyCount) > 0;

        protected void StartTask()
        {
            Interlocked.Increment(ref _BusyCount);
            BusyChangedEventHandler?.Invoke(null, EventArgs.Empty);
        }

        protected void EndTask()
        {
            Interlocked.Decrement(ref _BusyCount);
            BusyChangedEventHandler?.Invoke(null, EventArgs.Empty);
        }

        protected void WireBusyEventHandler()
        {
            // Each call adds another handler to the static event, and that event then keeps this
            // instance referenced.
            BusyChangedEventHandler += (sender, e) => { OnPropertyChanged("IsServerBusy"); OnPropertyChanged("CanExit"); };
        }
    }
}
