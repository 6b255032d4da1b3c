/*
 * Runs a single-instance tray application that links a shared view model to a notification-area
 * icon, a context menu and Windows toast notifications. The constructor waits for the Locator,
 * opens persistence and the JSON-RPC pipe client, and builds the optimizer. OnStartup then checks
 * the licence, builds the icon and menu, starts WMI watchers for started and stopped processes,
 * and restores an active state found in persistence. StateChanged events from the view model set
 * the menu text, the reset item and a timer-driven icon animation. When a recording program starts
 * or stops, a toast is raised, and its buttons come back through OnActivated. OnExit undoes active
 * optimizations, then stops the watchers and closes the pipe, persistence and icon in that order.
 */
namespace AlmeNia.OnAir
{
    using AlmeNia.LicenseMgr;
    using AlmeNia.OnAir.Library;
    using AlmeNia.OnAir.Library.Optimizers.Models;
    using AlmeNia.OnAir.Library.Persist;
    using AlmeNia.OnAir.Library.Rpc;
    using AlmeNia.OnAir.Properties;
    using Microsoft.Toolkit.Uwp.Notifications;
    using OnAir.Library.Optimizers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Forms = System.Windows.Forms;
    using Icon = System.Drawing.Icon;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App 
    {
        /// <summary>
        /// Created in OnStartup; every member that dereferences it with ! relies on OnStartup
        /// having run first.
        /// </summary>
        private Forms.NotifyIcon? NotifyIcon;
        private System.ComponentModel.Container? container;    

        private Forms.ContextMenuStrip? menuStrip;

        private readonly DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Frames that ChangeSystrayIcon cycles through while optimizations are active;
        /// animationIndex is the next frame to show.
        /// </summary>
        private readonly List<Icon> animatedIcons;
        private int animationIndex = 0;

        private readonly Persistence persistence;

        private ManagementEventWatcher? startWatch;
        private ManagementEventWatcher? stopWatch;

        /// <summary>
        /// Argument strings attached to toast buttons; OnActivated compares the returned argument
        /// against these to pick an action.
        /// </summary>
        private const string YES_ENABLE_OPTIMIZER = "YesOptimizer";
        private const string NO_ENABLE_OPTIMIZER = "NoOptimizer";
        private const string INFO_OPTIMIZER = "InfoOptimizer";
        private const string YES_STOP_OPTIMIZER = "StopOptimizer";
        private const string NO_STOP_OPTIMIZER = "NoOptimizer";
        /// <summary>
        /// Positions in the context menu, which must match the order of the Add calls in OnStartup:
        /// About 0, Start 1, Reset 2, Exit 3.
        /// </summary>
        private const int MENU_INDEX_START_STOP = 1;
        private const int MENU_INDEX_RESET = 2;

        /// <summary>
        /// Persistence keys: ON_OFF is read at startup to detect a still-active state, and
        /// FIRST_LAUNCH is the marker used by IsFirstLaunch.
        /// </summary>
        public const string ON_OFF = "OnOff";
        public const string FIRST_LAUNCH = "FirstLaunch";

        private static OptViewModel? optvm = null;

        private readonly OnAirOptimizer optimizer;
        private readonly AppSingleInstance mAppInstance;

        private readonly JsonRpcClient jsonRpcClient;
        private readonly Log logger;

        public App()
        {
            mAppInstance = new AppSingleInstance();

            // Early exit if another instance is already running
            if (!mAppInstance.IsUniqueInstanceToLaunch()) { Environment.Exit(0); }

            logger = new Log();

            // Splash Screen
            var splashScreen = new Thread(() =>
            {
                var splash = new SplashScreen();
                splash.Closed += (s, e) => splash.Dispatcher.InvokeShutdown();
                splash.Show();
                new DispatcherTimer(TimeSpan.FromSeconds(2.5), DispatcherPriority.Normal, (s, e) => splash.Close(), splash.Dispatcher);
                System.Windows.Threading.Dispatcher.Run();
            });
            // WPF windows need a single-threaded apartment, so the splash runs on its own STA
            // thread, whose dispatcher pumps its messages while it shows for 2.5 seconds and the
            // constructor carries on.
            splashScreen.SetApartmentState(ApartmentState.STA);
            splashScreen.Start();

            string[] argv = Environment.GetCommandLineArgs();

            // Polls every 10 ms until the Locator reports ready, because persistence and the view
            // model are taken from it.
            while (!Locator.IsInitialized)
            {
                Thread.Sleep(10);
            }

            persistence = Locator.Persistence;

            persistence.Init();

            // From here on, each StateChanged raised by the view model goes to HandleStateChange
            // and then ChangeIcon.
            optvm = Locator.OptViewModel;

            // OnAir
            optvm.StateChanged += HandleStateChange;

            Thread.Sleep(1000);

            Log.Debug("call JsonRpcClient ctor");
            // The client is started and handed to the service proxy before the greeting call below
            // uses it.
            jsonRpcClient = new JsonRpcClient();
            jsonRpcClient.Start();

            var proxy = Locator.A5ClientService;

            proxy.SetJsonRpcClient(jsonRpcClient);

            Log.Info("Pipe connection is " + jsonRpcClient.IsPipeConnected().ToString());

            // The greeting runs on the thread pool and its reply is discarded, so the constructor
            // never waits on the pipe.
            _ = Task.Run(async () => {
                var reply = await proxy.HelloA5("OnAir");
            });


            // Set up icon change animation 
            animatedIcons = new List<Icon>
            {
                OnAir.Properties.Resources.a5logom,
                OnAir.Properties.Resources.a5icon1,
                OnAir.Properties.Resources.a5logo_on
            };

            // Ticks every 2 seconds on the UI dispatcher; with three frames a full cycle takes 6
            // seconds. Only ChangeIcon starts or stops it.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            dispatcherTimer.Tick += ChangeSystrayIcon;

            int selectedIndex = 1;

            // The optimizer takes the view model and is then assigned back to it, before its count
            // of set optimizers is read.
            optimizer = new OnAirOptimizer(optvm, true);
            optvm.Optimizer = optimizer;

            optvm.NumOptimizers = optimizer.GetNumberOptimizersSet();

            if (selectedIndex != 0 || (argv.Length > 1 && argv[1].Equals("SysClocks")))
            {
                optvm.ClickIconCommand.Execute(null);
            }

        }

        public void HandleStateChange(object? sender, bool e)
        {
            ChangeIcon(e);
        }

        /// <summary>
        /// Relabels the start/stop item, disables Reset while active and enables it when inactive.
        /// It then either restarts the animation from the first frame or stops it and shows the
        /// static logo.
        /// </summary>
        public void ChangeIcon(bool on)
        {
            NotifyIcon!.ContextMenuStrip!.Items[MENU_INDEX_START_STOP].Text = on ? OnAir.Properties.Resources.STOP_MENU : OnAir.Properties.Resources.START_MENU;
            EnableResetMenu(!on);
            if (on)
            {
                animationIndex = 0;
                dispatcherTimer.Start();
            }
            else
            {
                dispatcherTimer.Stop();
                NotifyIcon!.Icon = OnAir.Properties.Resources.a5logom;

            }
        }

        /// <summary>
        /// Wraps before use: with 3 icons the ticks show frames 0, 1 and 2; on the next tick the
        /// index is 3, resets to 0, and the cycle repeats.
        /// </summary>
        private void ChangeSystrayIcon(object? sender, EventArgs e)
        {
            if (animationIndex >= animatedIcons.Count)
            {
                animationIndex = 0;
            }

            NotifyIcon!.Icon = animatedIcons[animationIndex++];
        }

        private void EnableResetMenu(bool on)
        {
            menuStrip!.Items[MENU_INDEX_RESET].Enabled = on;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Register license
            ILicensing licMgr = (ILicensing)new DigitalLicenseMgr();

            // Starts as a failed reply so the loop body runs at least once.
            LicenseReply reply = new() { Success = false };

            // Counts failed checks; any value above zero means activation was attempted, which
            // triggers the toast after the loop.
            int count = 0;
            // Validate license key
            while (!reply.Success)
            {
                reply = licMgr.IsLicenseValid();
                if (reply.Success) break;
                count++;

                // A false return from the dialog ends the process. A bypass leaves the loop
                // without a valid reply. Otherwise the licence is checked again.
                if (!licMgr.ShowActivationDialog()) Environment.Exit(0);
                if (licMgr.IsLicenseBypass()) break;
            }

            if (count > 0) optimizer.ShowToast(OnAir.Properties.Resources.ACTIVATION_MSG);

            container = new System.ComponentModel.Container();
            NotifyIcon = new Forms.NotifyIcon(container)
            {
                Icon = OnAir.Properties.Resources.a5logom,
                Text = OnAir.Properties.Resources.APP_NAME,
                Visible = true
            };

            menuStrip = new Forms.ContextMenuStrip();
            NotifyIcon.ContextMenuStrip = menuStrip;
            // This Add order fixes the indexes used by MENU_INDEX_START_STOP and MENU_INDEX_RESET.
            menuStrip.Items.Add(OnAir.Properties.Resources.ABOUT_MENU, null, AboutMenuHandler);
            menuStrip.Items.Add(OnAir.Properties.Resources.START_MENU, null, StartMenuHandler);
            menuStrip.Items.Add(OnAir.Properties.Resources.RESET_MENU, null, ResetMenuHandler);
            menuStrip.Items.Add(OnAir.Properties.Resources.EXIT_MENU, null, ExitMenuHandler);

            NotifyIcon.Click += NotifyIcon_Click;

            // Register for toast notifications and the start process watcher
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;

            StartAppLaunchWatcher();

            // Each optimizer reads its current state before the group checkboxes are set from the
            // two group optimizers.
            foreach (OptItem i in optvm.ListOptimizers)
            {
                i.ReadIsOn();
            }

            optvm.IsActionGroupChecked = optvm.ActionGroupOptimizer.IsOn;
            optvm.IsServiceGroupChecked = optvm.ServiceGroupOptimizer.IsOn;

            // A stored ON_OFF of True at startup means optimizations were left active. The view
            // model and optimizer are marked active, RestoreFromCrash runs, and Reset is disabled,
            // just as ChangeIcon does for the on state.
            Tuple<int, string>? isOn = persistence.ReadSetting(ON_OFF);
            if (isOn != null && isOn.Item2.Equals(Boolean.TrueString))
            {
                optvm.IsChecked = true;
                optimizer.IsActive = true;
                optvm.RestoreFromCrash();
                menuStrip.Items[MENU_INDEX_RESET].Enabled = false;
            }
       }

        private void NotifyIcon_Click(object? sender, EventArgs e)
        {
            // Plain EventArgs casts to null and counts as a left click; a right click is ignored
            // here and opens the ContextMenuStrip instead.
            var forms = e as System.Windows.Forms.MouseEventArgs;
            if (forms == null || forms.Button == Forms.MouseButtons.Left)
            {
                // Left:
                ICommand c = optvm!.ClickIconCommand;
                if (c.CanExecute(null))
                    c.Execute(null);
            }
        }

        private void StartMenuHandler(object? sender, EventArgs e)
        {
            // Menu item clicks may carry plain EventArgs, so a null cast is treated as a left
            // click; the other menu handlers use the same test.
            var forms = e as System.Windows.Forms.MouseEventArgs;
            if (forms == null || forms.Button == Forms.MouseButtons.Left)
            {
                // Left Click
                ICommand c = optvm!.StartOptimizerCommand;
                // CanExecute gates each command, so a command that reports it cannot run is
                // skipped.
                if (c.CanExecute(null))
                    c.Execute(null);
            }
        }

        private void ResetMenuHandler(object? sender, EventArgs e)
        {
            var forms = e as System.Windows.Forms.MouseEventArgs;
            if (forms == null || forms.Button == Forms.MouseButtons.Left)
            {
                // Left:
                ICommand c = optvm!.ResetDefaultsCommand;
                if (c.CanExecute(null))
                    c.Execute(null);
            }
        }

        private void AboutMenuHandler(object? sender, EventArgs e)
        {
            var forms = e as System.Windows.Forms.MouseEventArgs;
            if (forms == null || forms.Button == Forms.MouseButtons.Left)
            {
                // Left:
                ICommand c = optvm!.AboutCommand;
                if (c.CanExecute(null))
                    c.Execute(null);
            }
        }

        private void ExitMenuHandler(object? sender, EventArgs e)
        {
            var forms = e as System.Windows.Forms.MouseEventArgs;
            // Shutdown raises OnExit, where all cleanup happens.
            if (forms == null || forms.Button == Forms.MouseButtons.Left)
            {
                // Left:
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns true only when FIRST_LAUNCH is absent, and writes it at that moment, so every
        /// later call returns false.
        /// </summary>
        private bool IsFirstLaunch()
        {
            bool firstLaunch = true;
            Tuple<int, string>? firstLaunchString = persistence.ReadSetting(FIRST_LAUNCH);
            if (firstLaunchString != null)
            {
                firstLaunch = false;
            }
            else
            {
                persistence.WriteSetting(FIRST_LAUNCH, Boolean.FalseString);
            }
            return firstLaunch;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Active optimizations are undone and the view model unchecked before the watcher,
            // pipe and persistence are closed.
            if (optimizer.IsActive)
            {
                optimizer.DeactivateAll();
                optvm!.IsChecked = false;
            }

            ToastNotificationManagerCompat.OnActivated -= ToastNotificationManagerCompat_OnActivated;
            startWatch?.Stop();
            stopWatch?.Stop();
            optimizer.WaitForEvent(60000);

            jsonRpcClient?.Stop();

            persistence.Close();

            NotifyIcon!.Dispose();

            Log.Flush();

            base.OnExit(e);
        }

        private void StartAppLaunchWatcher()
        {
            try
            {
                // The WQL query polls every 0.025 seconds for newly created Win32_Process
                // instances. Each one raises StartProcess_EventArrived on a WMI thread.
                string queryString =
                "SELECT * FROM __InstanceCreationEvent " + "WITHIN .025 WHERE TargetInstance ISA 'Win32_Process'";

                startWatch = new ManagementEventWatcher(@"\\.\root\CIMV2", queryString);
                startWatch.EventArrived += new EventArrivedEventHandler(StartProcess_EventArrived);
                startWatch.Start();

                // Win32_ProcessStopTrace raises StopProcess_EventArrived when a process ends.
                stopWatch = new ManagementEventWatcher(@"\\.\root\CIMV2", "SELECT * FROM Win32_ProcessStopTrace");
                stopWatch.EventArrived += new EventArrivedEventHandler(StopProcess_EventArrived);
                stopWatch.Start();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the watchers that did not start stay off, so
                // their prompts will not appear.
                Log.Error("ManagementEventWatcher:" + ex);
            }
        }

        private void StartProcess_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance holds the new Win32_Process; its Caption is lowercased before the
            // lookup in DefaultDawProcs.
            ManagementBaseObject? mbo = (ManagementBaseObject?)e.NewEvent.Properties["TargetInstance"].Value;

            string? processName = mbo!.Properties["Caption"].Value.ToString()!.ToLower();

            if (DawModel.DefaultDawProcs.Contains(processName))
            {
                // The event arrives off the UI thread, so the toast is built through the
                // dispatcher; the five-second wait runs before, on the event's thread.
                Task.Delay(5000).Wait();
                this.Dispatcher.Invoke(new Action(() => {
                    // Bring our instance to the foreground so notification will show
                    OptHelper.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);

                    new ToastContentBuilder()
                    .SetToastDuration(ToastDuration.Short)
                    .SetToastScenario(ToastScenario.Default)
                    .AddText(OnAir.Properties.Resources.START_SO_PROMPT)
                    .AddAttributionText(OnAir.Properties.Resources.APP_NAME)
                    .AddButton(new ToastButton()
                        .SetContent(OnAir.Properties.Resources.YES)
                        .AddArgument(YES_ENABLE_OPTIMIZER)
                        .SetBackgroundActivation())
                    .AddButton(new ToastButton()
                        .SetContent(OnAir.Properties.Resources.NO)
                        .AddArgument(NO_ENABLE_OPTIMIZER)
                        .SetBackgroundActivation())
                    .AddButton(new ToastButton()
                        .SetContent("Info")
                        .AddArgument(INFO_OPTIMIZER)
                        .SetBackgroundActivation())
                    .Show(tst => {
                        // The toast expires 120 seconds after it is shown; the Yes, No and Info
                        // buttons return their arguments to OnActivated.
                        tst.ExpirationTime = DateTime.Now.AddSeconds(120);
                    });
                }));
             }
        }

        private void StopProcess_EventArrived(object sender, EventArrivedEventArgs e)
        {

            // Lowercases ProcessName as the start handler does; a match offers a toast about
            // stopping, which expires after 60 seconds.
            string? processName = e.NewEvent.Properties["ProcessName"].Value.ToString()!.ToLower();
            if (DawModel.DefaultDawProcs.Contains(processName))
            {
                Task.Delay(5000).Wait();
                this.Dispatcher.Invoke(new Action(() => {
                    // Bring our instance to the foreground so notification will show
                    OptHelper.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);

                    new ToastContentBuilder()
                    .SetToastDuration(ToastDuration.Short)
                    .AddText(OnAir.Properties.Resources.STOP_ONAIR)
                    .AddAttributionText(OnAir.Properties.Resources.APP_NAME)
                    .AddButton(new ToastButton()
                        .SetContent(OnAir.Properties.Resources.YES)
                        .AddArgument(YES_STOP_OPTIMIZER)
                        .SetBackgroundActivation())
                    .AddButton(new ToastButton()
                        .SetContent(OnAir.Properties.Resources.NO)
                        .AddArgument(NO_ENABLE_OPTIMIZER)
                        .SetBackgroundActivation())
                    .Show(tst => {
                        tst.ExpirationTime = DateTime.Now.AddSeconds(60);
                    });
                }));
            }
        }
        /// <summary>
        /// Yes-enable starts the optimizations, Yes-stop stops active ones as the Stop menu does,
        /// and Info shows more; every other argument, No included, leaves the state as it is.
        /// </summary>
        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            if (e.Argument.Equals(YES_ENABLE_OPTIMIZER))
            {
                optimizer.AutomaticallyStartOptimizer();
            }
            else if (e.Argument.Equals(YES_STOP_OPTIMIZER))
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (optimizer.IsActive)
                    {
                        StartMenuHandler(null, EventArgs.Empty);
                    }
                });
            }
            else if (e.Argument.Equals(INFO_OPTIMIZER))
            {
                new ToastContentBuilder()
                          .SetToastDuration(ToastDuration.Short)
                          .AddText(OnAir.Properties.Resources.START_ONAIR_INFO)
                          .AddAttributionText(OnAir.Properties.Resources.APP_NAME)
                          .AddButton(new ToastButton()
                              .SetContent(OnAir.Properties.Resources.YES)
                              .AddArgument(YES_ENABLE_OPTIMIZER)
                              .SetBackgroundActivation())
                          .AddButton(new ToastButton()
                              .SetContent(OnAir.Properties.Resources.NO)
                              .AddArgument(NO_ENABLE_OPTIMIZER)
                              .SetBackgroundActivation())
                          .Show(tst => {
                              // This follow-up toast stays for 180 seconds.
                              tst.ExpirationTime = DateTime.Now.AddSeconds(180);
                          });
            }
        }
    }
}
