using Microsoft.Win32;
using CyvaVio.Desktop.Agent.ADC;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using log4net.Util;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using MellaLor.Utilities;

namespace CyvaVio.Desktop.Agent
{
    /// <summary>
    /// This is the process entry point. It starts the agent, then pumps a hidden message loop that
    /// receives power and session events.
    /// </summary>
    internal static class Agent
    {
        const string User = "AGENT_USER_PLACEHOLDER";
        const string Password = "AGENT_PASSWORD_PLACEHOLDER";
        const string Resource = "PS_Agent";

        /// <summary>
        /// Null before start and after AgentStop, and every caller checks for that.
        /// </summary>
        static AgentImpl _agent;
        /// <summary>
        /// Stores whether the agent has been suspended due to a system event
        /// </summary>
        static volatile bool _isSuspended = false;

        /// <summary>
        /// The logger for the agent
        /// </summary>
        public static ILog Logger { get; private set; }

        static void Main(string[] args)
        {
            AgentRunWindow();
        }

        public static void AgentStart()
        {
            Uri configPath = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Agent.Log4net.config");
            // This must be set before Configure so the log4net config can use the process name.
            GlobalContext.Properties["pname"] = Process.GetCurrentProcess().ProcessName;
                        //Register log4net configuration with process name parameter corresponding to this process

            XmlConfigurator.Configure(configPath);
            Logger = LogManager.GetLogger(typeof(Agent));
            Context.Current.Logger = Logger;

            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += (sender, e) =>
            {
                Logger.Error("Unhandled Exception.", e.ExceptionObject as Exception);
                // A crash stops the agent so its shutdown runs before the process ends.
                AgentStop();
            };

            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                // Marking the exception as observed keeps an unobserved task fault from ending the
                // process.
                eventArgs.SetObserved();

                eventArgs.Exception.Handle(ex =>
                {
                    Logger.Error("Unobserved Task Exception.", ex);
                    return true;
                });
            };

            _agent = new AgentImpl(User, Password, Resource, Logger);
            _agent.Init();

            _agent.Connect();

            Logger.Info("Agent Started.");
        }

        private static void AgentRunWindow() //Make a window to monitor the agent status
        {
            bool mutxIsCreated;

            // Only the first process in the session starts the agent and runs the message loop.
            // Later ones return straight away, so they never sign on in its place.
            using (var mutex = new Mutex(true, @"Local\MellaLor.Agent", out mutxIsCreated))
            {
                if (mutxIsCreated)
                {
                    AgentStart();
                    Application.ApplicationExit += ApplicationExit;
                    SystemEvents.PowerModeChanged += PowerModeChanged;
                    SystemEvents.SessionSwitch += SessionSwitch;
                    SystemEvents.SessionEnding += SessionEnding;

                    Application.Run();
                }
            }
        }

        public static void AgentStop()
        {
            if (_agent != null)
            {
                _agent.Shutdown();
                _agent = null;
            }

            Logger.Info("Agent Stopped.");
        }

        static void SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Logger.InfoFormat("SessionSwitch {0}", e.Reason);

            switch (e.Reason)
            {
                // At logoff the agent stops and the loop ends. Lock and disconnect leave it
                // running.
                case SessionSwitchReason.SessionLogoff:
                    AgentStop();
                    Application.Exit();
                    break;
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionLogon:
                case SessionSwitchReason.SessionUnlock:
                case SessionSwitchReason.SessionRemoteControl:
                    //If coming back from a suspend, just restart instead of waiting for the connection to fail and restart
                    if (_isSuspended)
                    {
                        _isSuspended = false;

                        AgentPowerEvent(PowerBroadcastStatus.ResumeAutomatic);
                    }
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLock:
                    break;
            }
        }


        static void SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Logger.InfoFormat("SessionEnding {0}", e.Reason);

            AgentStop();
            Application.Exit();
        }


        static void PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Logger.InfoFormat("PowerModeChanged {0}", e.Mode);

            switch (e.Mode)
            {
                // StatusChange is also treated as a wake-up, since Resume may not arrive on its
                // own.
                case PowerModes.StatusChange:   //Could be going on or off battery and/or power saving mode.
                case PowerModes.Resume:         //The operating system is about to resume from a suspended state or from the Standby state.
                    if (_isSuspended)
                    {
                        _isSuspended = false;

                        AgentPowerEvent(PowerBroadcastStatus.ResumeAutomatic);
                    }
                    break;
                case PowerModes.Suspend:        //The operating system is about to suspend or enter Standby state.
                    _isSuspended = true;

                    AgentPowerEvent(PowerBroadcastStatus.Suspend);
                    break;
            }
        }

        /// <summary>
        /// SystemEvents keeps static references, so the handlers are removed to avoid leaking this
        /// class.
        /// </summary>
        static void ApplicationExit(object sender, EventArgs e)
        {
            Application.ApplicationExit -= ApplicationExit;
            SystemEvents.PowerModeChanged -= PowerModeChanged;
            SystemEvents.SessionSwitch -= SessionSwitch;
            SystemEvents.SessionEnding -= SessionEnding;

        }

        /// <summary>
        /// Notifies the agent of a power event
        /// </summary>
        /// <param name="powerStatus">The power event the system has encountered</param>
        /// <returns>true if agent received power event and successfully processed it otherwise, returns false</returns>
        public static bool AgentPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Returns false when no agent exists instead of throwing.
            return (_agent != null && _agent.OnPowerEvent(powerStatus));
        }
    }
}
