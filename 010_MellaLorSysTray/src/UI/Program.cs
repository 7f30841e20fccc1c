/*
 * Keeps one tray instance per user session, using a named mutex and, under Mono, a file lock. A
 * 30-second timer polls GlobalDb for communication states not yet announced and hands their
 * sources to the form's offline dialog. When that dialog's task yields true, it marks their keys
 * displayed. The message loop runs with no main form, and the finally block tears down the timer,
 * the form and the mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics; 
using System.Timers;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using MellaLor.SysTray.BusinessLogic.QBServiceAccessor;
using System.Threading; //For Mutex
using System.Threading.Tasks;
using MellaLor.Utilities;
using MellaLor.Utilities.Data;

namespace MellaLor.SysTray.UI
{
	internal static class Program
	{
		private static SysTrayForm _form;
	    private static System.Timers.Timer _timer;
		
        public static ILog Logger { get; private set; }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
            //This is starting MellaLor.SysTray.exe when the 
            //user logs into Windows.
            bool bIsWatchDogAccessLine = false;
            // Only the first argument counts, compared case-insensitively: "-WatchDog" sets the
            // flag, while an empty or different first argument leaves it false.
            if (args.Length >= 1)
            {
                var value = args[0];
                bIsWatchDogAccessLine = !string.IsNullOrEmpty(value) && value.ToLower() == "-watchdog";
            }

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // The handler fetches its own logger, because the Logger property is set only by
            // SetupLogger and may still be null.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(SysTrayUnhandledExceptionHandler);
		    XmlConfigurator.Configure();

		    bool createdNew;
			// The mutex is requested already owned; createdNew is false when another process in
			// the same session holds the name, and then Main simply returns.
			using (Mutex _mutex = new Mutex(true, "Local\\MellaLor.SysTray", out createdNew))
			{
				if (createdNew && TakeInstanceLock())
				{
					try
					{
					    // 30000 ms is 30 seconds; System.Timers.Timer raises Elapsed on a
					    // thread-pool thread, not the UI thread.
					    _timer = new System.Timers.Timer(30000);
					    _timer.Elapsed += OnTimedEvent;
					    _timer.Enabled = true;

					    // Marking each exception observed and handled keeps faults from tasks
					    // nobody waits on, such as the continuation in OnTimedEvent, from
					    // escalating; they are only logged.
					    TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
					    {
					        eventArgs.SetObserved();

	                        eventArgs.Exception.Handle(ex =>
	                        {
	                            Logger.Error("Unobserved Task Exception", ex);
	                            return true;
	                        });
					    };

	                    Application.SetCompatibleTextRenderingDefault(false);

				        _form = new SysTrayForm(bIsWatchDogAccessLine);

	                    // Run without a form, the loop ends only on Application.Exit, not when any
	                    // window closes.
	                    Application.Run();
					}
					finally
					{
					    // The timer is disposed first so that no further ticks reach the form
					    // after it is disposed.
					    _timer.Dispose();
					    _timer = null;

	                    if (_form != null)
						{
							_form.Dispose();
							_form = null;
						}

						// Release is valid here because this thread created and owns the mutex.
						_mutex.ReleaseMutex();
					}
				}
			}
		}

	    // Mono keeps a named mutex inside one process, so a second tray would not see the first.
	    // There a lock on a file of the user's in the temp folder stands in; it is held until the
	    // process ends.
	    private static FileStream _instanceLock;

	    private static bool TakeInstanceLock()
	    {
	        // Outside Mono the mutex alone decides, so this returns true at once.
	        if (Type.GetType("Mono.Runtime") == null)
	            return true;
	        try
	        {
	            // One file per user, e.g. user "ann" gives MellaLor.SysTray.ann.lock; shared
	            // opening lets a second instance open it, so the clash shows up only at Lock as an
	            // IOException.
	            _instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), "MellaLor.SysTray." + Environment.UserName + ".lock"),
	                                           FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
	            // The stream is kept in a static field and never closed, so the one-byte lock
	            // lasts until the process ends.
	            _instanceLock.Lock(0, 1);
	            return true;
	        }
	        catch (IOException)
	        {
	            return false;
	        }
	    }

	    private static void OnTimedEvent(object source, ElapsedEventArgs e)
	    {
	        var global = new GlobalDb();
	        var communicationState = global.CommunicationStates;
	        var componentsList = communicationState.GetUnAnnounced();
	        if (componentsList.Count > 0)
	        {
	            // The array and keylist are filled in list order, so each Source lines up with its
	            // Key.
	            string[] componentsArray = new string[componentsList.Count];
	            var keylist = new List<long>();

                foreach (var component in componentsList)
                {
                    componentsArray[componentsList.IndexOf(component)] = component.Source;
                    keylist.Add((long)component.Key);
                }

                // With no form, nothing is updated, and the same states come back on a later tick.
                if (_form != null)
                {
                    var task = _form.ShowComponentsOfflineDialog(componentsArray);
                    task.ContinueWith((task1) => UpdateDb(task1, keylist));
                }
            }
            
	    }

        private static void UpdateDb(Task<bool> task, List<long> keylist)
	    {
	        // Reading Result on a faulted dialog task throws inside the continuation, where the
	        // unobserved-task handler logs it.
	        if (task.Result)
	        {
                var global = new GlobalDb();
                var cs = global.CommunicationStates;
                cs.UpdateDisplayed(keylist);
	        }
	    }

        private static void SysTrayUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var logger = LogManager.GetLogger(typeof(Program));
            logger.Error("SysTrayUnhandledExceptionHandler received unhandled exception\n", (Exception)args.ExceptionObject);
        }

        public static void SetupLogger()
        {
            var conUri = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SysTray.Log4net.config");
            // "pname" exposes the process name to layouts in the log4net config.
            log4net.GlobalContext.Properties["pname"] = Process.GetCurrentProcess().ProcessName;
            XmlConfigurator.Configure(conUri);
            Logger = LogManager.GetLogger(typeof(Program));
            Context.Current.Logger = Logger;
            CommonUtils.LogCoreVersionInfo(Logger);
        }

        // We don't want any logging after we're done using the account for testing purposes; do this by specifying a stream for Log4Net logging configuration that doesn't log anything
        private static Stream Nolog4netFilesLoggingConfig()
        {
            string noop = " <?xml version=\"1.0\"?>\r\n<log4net>\r\n  <root>\r\n    <!-- OFF, FATAL, ERROR, WARN, DEBUG, INFO, ALL -->\r\n    <level value=\"OFF\" />\r\n  </root>\r\n</log4net>";

            return new MemoryStream(Encoding.Default.GetBytes(noop));
        }
	}
}
