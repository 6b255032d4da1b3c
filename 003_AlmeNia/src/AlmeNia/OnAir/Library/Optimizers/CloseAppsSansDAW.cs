/*
 * Closes every running app that is neither a DAW nor on the user's exclusion list, raises DAW
 * processes to high priority, and relaunches the closed apps on deactivation. The exclusion list
 * lives in the shared AppsViewModel. The constructor loads it from prefixed settings, and
 * WriteOptions replaces those settings with the current list. Activate records each closed app
 * both in procsClosed and as a persisted "::"-separated entry. Deactivate relaunches from
 * procsClosed, which RestoreCrash can rebuild from those entries after a crash.
 */
using AlmeNia.OnAir.Library.Optimizers.Models;
using AlmeNia.OnAir.Library.Optimizers.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlmeNia.OnAir.Library.Optimizers
{
    [OptimizerItem(OptCategory.Apps, true, true, null)]
    public class CloseAppsSansDAW : OptItem
    {
        /// <summary>
        /// Middle segment of every exclusion key, so an exclusion "obs64" is stored under
        /// "{Name}-Excl-obs64".
        /// </summary>
        private const string DB_EXPROC_PREFIX = "Excl";
        /// <summary>
        /// Windows WM_CLOSE message id, posted to the main window of each non-elevated app that
        /// Activate closes.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// The exclusion, DAW and process lists are held here, so the options dialog and this
        /// optimizer work on the same lists.
        /// </summary>
        private readonly AppsViewModel appsViewModel;
        private ObservableCollection<ProcessRecord> processes = new ObservableCollection<ProcessRecord>();
        /// <summary>
        /// Apps closed by the last Activate, or rebuilt by RestoreCrash; Deactivate relaunches
        /// exactly these.
        /// </summary>
        private readonly IList<ProcClosed> procsClosed = new List<ProcClosed>();
        
        public CloseAppsSansDAW() : base()
        {
            appsViewModel = Locator.AppsViewModel;
            Title = Properties.Resources.CLOSEAPPS_DESC;
            HelpText = Properties.Resources.CLOSEAPPS_HELP;
            HasOptions = true;
            var prefExclProcs = ReadOptions();
            if(prefExclProcs != null)
            {
                var search = MakeExProcSettingPrefixKey();
                foreach (var prefProcName in prefExclProcs)
                {
                    // Stored keys carry the "{Name}-Excl-" prefix, so cutting its length leaves
                    // the bare process name.
                    var exclProcName = prefProcName.Substring(search.Length);
                    AddExclusionProc(exclProcName);
                }
            }
        }

        public override List<string> ReadOptions()
        {
            // The cast assumes the persistence layer returns a List<string> for prefix reads.
            return (List<string>)Persistence.ReadPrefixSettings(MakeExProcSettingPrefixKey());
        }

        public override int WriteOptions()
        {
            var rc = 0;
            // Delete existing prefix entries first
            Persistence.RemovePrefixSettings(MakeExProcSettingPrefixKey());
            // Now save the current exclusion proc list
            foreach (var exclProc in appsViewModel.ExclusionProcs)
            {
                rc = Persistence.UpsertSetting(MakeExProcSettingKey(exclProc), true.ToString());
                // The loop stops at the first upsert that returns 0 and returns that value; an
                // empty exclusion list also returns 0.
                if (rc == 0)
                {
                    break;
                }
            }
            return rc;
        }

        public string MakeExProcSettingKey(string exclusionProc)
        {
            return $"{Name}-{DB_EXPROC_PREFIX}-{exclusionProc}";
        }

        public string MakeExProcSettingPrefixKey()
        {
            return $"{Name}-{DB_EXPROC_PREFIX}-";
        }

        public ObservableCollection<ProcessRecord> ProcessList
        {
            get => processes;
            set => processes = value;
        }

        public List<Item> DawProcs
        {
            get => appsViewModel.DawProcs;
            set => appsViewModel.DawProcs = value;
        }

        public List<Item> AppsMenu => appsViewModel.AppsMenu;

        public override bool Deactivate()
        {
            foreach (var procClosed in procsClosed)
            {
                var appPath = procClosed.FullPath;
                if (string.IsNullOrEmpty(appPath))
                {
                    // With no stored path the executable name is launched instead, relying on the
                    // shell to resolve it.
                    appPath = procClosed.ExeName;
                }

                if (procClosed.IsUWP)
                {
                    // UWP apps are launched through the shell apps folder, with "!App" appended as
                    // the application entry id.
                    appPath = "shell:AppsFolder\\" + appPath + "!App";
                }

                using var proc = new Process();
                proc.StartInfo.FileName = appPath;
                try
                {
                    // A launch failure is swallowed so the remaining apps are still relaunched;
                    // Deactivate returns true regardless.
                    proc.Start();
                }
                catch(Exception)
                {
                }
            }

            Persistence.RemovePrefixEntries(Name);
            var done = new ManualResetEvent(false);
            Task.Run(async () => {
                await Locator.A5ClientService.RevertAllProcessessPriority();
                done.Set();
            });
            // Waits at most 1000 ms for the priority revert, after which Deactivate returns even
            // if the revert is still running.
            done.WaitOne(1000);
            return true;
        }

        public void AddExclusionProc(string procName)
        {
            // Guards against duplicates when the same name is loaded or added twice.
            if (!appsViewModel.ExclusionProcs.Contains(procName))
            {
                appsViewModel.ExclusionProcs.Add(procName);
            }
        }
        public void RemoveExclusionProc(string procName)
        {
            appsViewModel.ExclusionProcs.Remove(procName);
        }

        public override bool ResetDefault()
        {
            return true;
        }

        public override void OptimizerOptionsClick(object sender, object meta)
        {
            var runningApps = new RunningApps(this) { Owner = MainWindow.GetMainWindow };
            runningApps.ShowDialog();
        }

        public override bool Activate()
        {
            var success = true;
            processes.Clear();
            QueryProcsProcess();
            procsClosed.Clear();
            var currentProcId = Process.GetCurrentProcess().Id;
            // The current process is skipped so the optimizer never closes its own host.
            foreach (var rec in ProcessList.Where(r => !r.IsDAW && !appsViewModel.ExclusionProcs.Contains(r.ProcessName) && r.ProcessId != currentProcId))
            {
                if (rec.IsElevated)
                {
                    var manualResetEvent = new ManualResetEvent(false);
                    Task.Run(async () =>
                    {
                        await Locator.A5ClientService.CloseElevatedWindow(rec.WindowHandle.ToInt64());
                        manualResetEvent.Set();
                    });
                    // Elevated windows are closed through the service, waiting up to 1 s each so
                    // one slow close cannot stall the loop for long.
                    manualResetEvent.WaitOne(1000);
                }
                else
                {
                    // PostMessage returns without waiting, so the app may still be closing, or may
                    // refuse, after Activate returns.
                    OptHelper.PostMessage(rec.WindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                
                // Field order is fixed; RestoreCrash reads name at 0, path at 2, UWP at 3 and
                // elevated at 4, and skips the friendly name at 1.
                var info = $"{rec.ProcessName}::{rec.FriendlyName}::{rec.FullPath}::{rec.IsUwp}::{rec.IsElevated}";
                // PersistId ends up holding the id of the last entry written.
                PersistId = Persistence.WriteEntry(Name, info);

                procsClosed.Add(new ProcClosed
                {
                    FullPath = rec.FullPath,
                    ExeName = rec.ProcessName,
                    IsUWP = rec.IsUwp,
                    IsElevated = rec.IsElevated
                });
            }
            // Each DAW gets a high-priority request, waiting at most 1 s per process.
            foreach (var rec in ProcessList.Where(r => r.IsDAW))
            {
                var manualResetEvent = new ManualResetEvent(false);
                Task.Run(async () =>
                {
                    await Locator.A5ClientService.SetProcessHighPriority(rec.ProcessName);
                    manualResetEvent.Set();
                });
                manualResetEvent.WaitOne(1000);
            }
            return success;
        }

        private void QueryProcsProcess()
        {
            // Replaces the collection with a fresh query result, so earlier references to
            // ProcessList no longer see updates.
            processes = appsViewModel.ProcessesModel.QueryProcsProcess();
        }

        public override string ActivateText()
        {
            return Properties.Resources.CLOSEAPPS_ACTIVATE;
        }

        public override string DeactivateText() => Properties.Resources.CLOSEAPPS_DEACTIVATE;

        public override bool RestoreCrash()
        {
            procsClosed.Clear();
            var info = Persistence.ReadEntries(Name);
            foreach (var procAndPath in info)
            {
                // For example "notes::Notes::::False::False" gives ExeName "notes" and an empty
                // FullPath, which makes Deactivate launch "notes".
                var rtnInfo = procAndPath.Split(new string[] { "::" }, StringSplitOptions.None);
                procsClosed.Add(new ProcClosed
                {
                    FullPath = rtnInfo[2],
                    ExeName = rtnInfo[0],
                    IsUWP = Convert.ToBoolean(rtnInfo[3]),
                    IsElevated = Convert.ToBoolean(rtnInfo[4])
                });
            }
            return true;
        }
    }

    /// <summary>
    /// Just the data Deactivate needs to relaunch an app it closed.
    /// </summary>
    public class ProcClosed
    {
        public string FullPath;
        public string ExeName;
        public bool IsUWP;
        public bool IsElevated;
    }
}
