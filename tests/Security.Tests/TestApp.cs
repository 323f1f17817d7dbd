using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using UserManager.ViewModel;
using Xunit;

namespace Security.Tests
{
    // Tests that log in share LiveRegisterDb.Server: they run one at a time, after the others
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    // Drives the app as its window does: the view models live on one UI thread, and work sent to it from other threads waits
    // for that thread (WPF's dispatcher); the LiveRegister stand-in runs in-process on a free loopback port
    public sealed class TestApp : SynchronizationContext
    {
        /// <summary>
        /// Work waiting for the UI thread. A null entry ends the loop.
        /// </summary>
        private readonly BlockingCollection<Action?> _queue = new BlockingCollection<Action?>();
        private Thread? _thread;
        /// <summary>
        /// Once set, Send runs work on the calling thread, since nothing takes from the queue any
        /// more.
        /// </summary>
        private volatile bool _stopped;

        // Saved connections go to a temporary application-data folder ($XDG_CONFIG_HOME), before LiveRegisterDb first reads it
        [ModuleInitializer]
        internal static void UseTempAppData()
        {
            var dir = Directory.CreateTempSubdirectory("usermanager-tests");
            dir.CreateSubdirectory(Path.Combine("LiveRegister", "UserManager"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir.FullName);
            // The invariant culture keeps formatted numbers and text the same on every machine.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => dir.Delete(true);
        }

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            // Work from the UI thread itself runs inline, because waiting on its own queue would
            // deadlock.
            if (_stopped || Thread.CurrentThread == _thread) { d(state); return; }
            using var sent = new ManualResetEventSlim();
            // The finally releases the sender even when d throws. The exception then reaches the
            // loop's catch.
            _queue.Add(() => { try { d(state); } finally { sent.Set(); } });
            sent.Wait();
        }

        public static Task OnUiThread(Func<Task> body)
        {
            var ui = new TestApp();
            var result = new TaskCompletionSource();
            ui._thread = new Thread(() =>
            {
                SetSynchronizationContext(ui);
                Task task = body();
                // When the body finishes, a null is queued after any work already posted, so that
                // work still runs before the loop stops.
                task.ContinueWith(t => ui._queue.Add(null), TaskScheduler.Default);
                while (ui._queue.Take() is Action work)
                    try { work(); } catch (Exception e) { result.TrySetException(e); }
                ui._stopped = true;
                // TrySet keeps the first failure if posted work has already failed.
                if (task.Exception != null) result.TrySetException(task.Exception.InnerExceptions); else result.TrySetResult();
            });
            ui._thread.Start();
            return result.Task;
        }

        // Logs in on the stand-in the way the connection screen does, on the UI thread, then runs the test
        public static Task LoggedIn(Func<UserManagerViewModel, Task> test) => OnUiThread(async () =>
        {
            // Each test gets its own server on a free port, disposed when the test ends.
            using var server = new LiveRegisterServer.Server();
            int port = server.Start();
            var um = new UserManagerViewModel();
            await AddConnection(um, port, "lradmin", "Passw0rd!");
            um.LoginViewModel!.LoginCommand.Execute(null);
            await Until(um, () => um.LoginViewModel == null && !um.IsServerBusy);
            await test(um);
        });

        public static async Task<ConnectionDetailsViewModel> AddConnection(UserManagerViewModel um, int port, string user, string password)
        {
            um.LoginViewModel!.AddConnectionCommand.Execute(null);
            var c = um.NewLoginViewModel!;
            c.Server = "127.0.0.1," + port;
            c.Database = "LiveRegister";
            c.SelectedSecurity = c.SecuritySettings[1];
            c.User = user;
            c.Password = password;
            c.SaveDBCommand.Execute(null);
            // Saving either closes the dialog or shows a message box, and the caller checks which.
            await Until(um, () => um.NewLoginViewModel == null || um.MessageBoxViewModel != null);
            return c;
        }

        // Waits up to 10 s; a failure shows the message box the user would see
        public static async Task Until(UserManagerViewModel um, Func<bool> done)
        {
            // 200 polls 50 ms apart give the 10 s limit. Task.Delay resumes on the UI thread
            // through Post.
            for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
            Assert.True(done(), "Timed out; message: " + um.MessageBoxViewModel?.Message);
        }
    }
}
