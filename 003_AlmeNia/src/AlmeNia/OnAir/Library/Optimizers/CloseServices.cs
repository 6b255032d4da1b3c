/*
 * Stops a user-maintained set of non-essential Windows services while the optimizer is active, and
 * starts them again on deactivation. The constructor fills the service list and the saved
 * non-essential names on a background task. ToggleServices, the options dialog and RestoreCrash
 * all wait on that task first. Activate stops each running, stoppable listed service, records it
 * in disableList, persists its name, then polls until all report Stopped or 15 seconds pass.
 * Deactivate restarts disableList the same way, and RestoreCrash rebuilds disableList from
 * persisted names after a crash.
 */
using AlmeNia.OnAir.Library.Optimizers.Models;
using AlmeNia.OnAir.Library.Optimizers.Options;
using AlmeNia.OnAir.Library.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AlmeNia.OnAir.Library.Optimizers
{
    [OptimizerItem(OptCategory.Services, true, false)]
    public class CloseServices : OptItem
    {
        /// <summary>
        /// Backing store of ServicesList; filled by QueryServices and filtered by NonEssentialList
        /// and ToggleServices.
        /// </summary>
        private ObservableCollection<ServiceRecord> records;
        /// <summary>
        /// Services this optimizer stopped, with their status read just after Stop; only these are
        /// restarted on deactivation.
        /// </summary>
        private readonly Dictionary<ServiceRecord, ServiceControllerStatus> disableList = new Dictionary<ServiceRecord, ServiceControllerStatus>();
        /// <summary>
        /// While false, Activate stops nothing and still returns true; it is cleared by stopping or
        /// by RestoreCrash and set again after restarting.
        /// </summary>
        bool nonEssentialServicesRunning = true;
        /// <summary>
        /// Names marked non-essential; names with no installed service are kept but never matched.
        /// </summary>
        private readonly ObservableCollection<string> nonEssentialSvcs = new ObservableCollection<string>();
        /// <summary>
        /// Seed list, used only when the initialization setting is absent.
        /// </summary>
        private readonly List<string> starterNonEssentialServices = new List<string> {
            "icssvc", "Spooler", "StiSvc", "DiagTrack", "MapsBroker",
            "WpcMonSvc", "wisvc", "AdobeARMservice", "AzureAttestService",
            "DPS", "MongoDB", "MSSQLSERVER", "W3SVC", "WslInstaller"
        };
        /// <summary>
        /// The stored key itself; changing this string makes the next start treat the store as
        /// uninitialized and reseed the list.
        /// </summary>
        private const string DB_CLOSESERVICES_INIT = "CloseSvcsIntialized";
        private readonly Task loading;

        public CloseServices()
        {
            HasOptions = true;
            HelpText = Properties.Resources.CLOSESVCS_HELP;
            Title = Properties.Resources.CLOSESVCS_DESC;
            // Created before the task starts so QueryServices has a collection to add to.
            ServicesList = new ObservableCollection<ServiceRecord>();
            loading = Task.Run(() => {
                ServicesMenu = new List<MenuItem>();
                QueryServices();
                if (Persistence.ReadSetting(DB_CLOSESERVICES_INIT) == null)
                {
                    foreach (var nesvc in starterNonEssentialServices)
                    {
                        nonEssentialSvcs.Add(nesvc);
                        var rec = records.FirstOrDefault(x => x.ServiceName.Equals(nesvc));
                        if (rec != null)
                        {
                            rec.NonEssential = true;
                        }
                    }
                    // Persists the seed names and the init flag, so later starts take the else
                    // branch.
                    WriteOptions();
                }
                else
                {
                    var prefNonEssentialSvcs = Persistence.ReadPrefixSettings(Name);
                    foreach (var prefSvc in prefNonEssentialSvcs)
                    {
                        // Keys are "{Name}-{service}", so skipping Name plus the dash turns
                        // "{Name}-Spooler" into "Spooler".
                        var svcNameOnly = prefSvc.Substring(Name.Length + 1);
                        nonEssentialSvcs.Add(svcNameOnly);
                        var rec = records.FirstOrDefault(x => x.ServiceName.Equals(svcNameOnly));
                        if (rec != null)
                        {
                            rec.NonEssential = true;
                        }
                    }
                }
                // ServicesMenu is created inside the task, so it stays unset until loading
                // finishes.
                var menuSvcType = new MenuItem
                {
                    Title = Properties.Resources.SERVICE_OPTIONS
                };

                ServicesMenu.Add(menuSvcType);
            });
        }

        public List<MenuItem> ServicesMenu { get; set; }

        public override int WriteOptions()
        {
            var rc = 0;
            foreach (var svc in nonEssentialSvcs)
            {
                rc = Persistence.UpsertSetting(MakeSettingKey(svc), true.ToString());
                if (rc == 0)
                {
                    break;
                }
            }
            // The returned code comes from writing the init flag, after as many name upserts as
            // ran before one returned 0.
            return Persistence.UpsertSetting(DB_CLOSESERVICES_INIT, true.ToString());
        }

        public void SetNonEssential(ServiceRecord rec, bool nonEssential)
        {
            rec.NonEssential = nonEssential;
            // Marking only updates memory until the next WriteOptions, while unmarking deletes the
            // stored setting at once.
            if (nonEssential && !nonEssentialSvcs.Contains(rec.ServiceName))
            {
                nonEssentialSvcs.Add(rec.ServiceName);
            }
            else if (!nonEssential && nonEssentialSvcs.Remove(rec.ServiceName))
            {
                Persistence.RemoveSetting(MakeSettingKey(rec.ServiceName));
            }
        }

        public string MakeSettingKey(string serviceName)
        {
            return $"{Name}-{serviceName}";
        }

        public ObservableCollection<ServiceRecord> ServicesList
        {
            get => records;
            private set => records = value;
        }

        /// <summary>
        /// Shows saved non-essential services unless temporarily deleted, plus temporary additions
        /// made in the options.
        /// </summary>
        public IEnumerable<ServiceRecord> NonEssentialList => records.Where(x => (x.NonEssential && !x.TemporaryDelete) || x.TemporaryAdd);

        public void UpdateList()
        {
            // NonEssentialList is computed, so bindings refresh only when this change notice is
            // raised.
            OnPropertyChanged(nameof(NonEssentialList));
        }

        private void QueryServices()
        {
            try
            {
                foreach (var svc in ServiceController.GetServices())
                {
                    var rec = new ServiceRecord
                    {
                        SvcController = svc,
                        NonEssential = false
                    };
                    // A Win32Exception during enumeration is swallowed, leaving whatever records
                    // were added before it.
                    records.Add(rec);
                }
            }
            catch (Win32Exception)
            {

            }
        }

        public override bool Deactivate()
        {
            var success = ToggleServices(true);
            if (success)
            {
                // Persisted entries are removed only when no Start call threw.
                Persistence.RemoveEntries(Name);
            }
            return success;
        }

        public override string DeactivateText()
        {
            return Properties.Resources.CLOSESVCS_DEACTIVATE;
        }

        private bool ToggleServices(bool enable)
        {
            var start = Environment.TickCount;
            var currTime = Environment.TickCount;
            var counter = 0;
            var success = true;
            // The services and the saved list are loaded in the background by the constructor.
            Task.WaitAny(loading);
            // Stopping runs only if the previous stop was undone, so a second Activate does not
            // stop services twice.
            if (!enable && nonEssentialServicesRunning)
            {
                // Services from the non-essential list, as saved and edited in the options
                var stopServices = from nes in nonEssentialSvcs
                                   from rec in records
                                   where nes == rec.ServiceName
                                   select rec;

                foreach (var service in stopServices)
                {                   
                    if (service != null)
                    {
                        if (service.SvcController.CanStop && service.SvcController.Status == ServiceControllerStatus.Running)
                        {
                            // ChangeStatus holds the pre-stop status until polling sees Stopped,
                            // which lets polling skip finished services.
                            service.ChangeStatus = service.SvcController.Status;
                            try
                            {
                                service.SvcController.Stop();
                                disableList.Add(service, service.SvcController.Status);
                                // Persisted right after each stop so RestoreCrash can find
                                // services stopped before a crash.
                                Persistence.WriteEntry(Name, service.ServiceName);
                            }
                            catch (Exception)
                            {
                                // A failed stop marks the result false but the loop continues with
                                // the other services.
                                success = false;
                            }
                        }
                    }
                }

                // The do-while always sleeps at least once; with an empty disableList it exits
                // after one 250 ms pass because 0 < 0 is false. With three services where one
                // never stops, it runs until about 15000 ms and ends with counter at 2.
                do
                {
                    Thread.Sleep(250);
                    foreach (var sd in disableList)
                    {
                        if (sd.Key.ChangeStatus != ServiceControllerStatus.Stopped)
                        {
                            var sc = sd.Key.SvcController;
                            sc.Refresh();
                            if(sc.Status == ServiceControllerStatus.Stopped)
                            {
                                counter++;
                                sd.Key.ChangeStatus = ServiceControllerStatus.Stopped;
                            }
                        }
                    }
                    currTime = Environment.TickCount;
                } while (((currTime - start) < 15000) && (counter < disableList.Count));
                // Cleared even if some services had not stopped within the timeout.
                nonEssentialServicesRunning = false;
            }
            else if (enable)
            {
                foreach (var sd in disableList)
                {
                    var sc = sd.Key.SvcController;
                    try
                    {
                        // Every recorded service is started, whether or not its stop completed.
                        sc.Start();
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                }
                do
                {
                    Thread.Sleep(250);
                    foreach (var sd in disableList)
                    {
                        if (sd.Key.ChangeStatus != ServiceControllerStatus.Running)
                        {
                            var sc = sd.Key.SvcController;
                            sc.Refresh();
                            if (sc.Status == ServiceControllerStatus.Running)
                            {
                                counter++;
                                sd.Key.ChangeStatus = ServiceControllerStatus.Running;
                                // Entries are removed only for services seen Running, so any still
                                // down after 15 s keep their persisted entry.
                                Persistence.RemoveEntry(Name, sd.Key.ServiceName);
                            }
                        }
                    }
                    currTime = Environment.TickCount;
                } while (((currTime - start) < 15000) && (counter < disableList.Count));
                // The list is emptied even on timeout, so a second Deactivate restarts nothing.
                disableList.Clear();
                nonEssentialServicesRunning = true;
            }
            return success;
        }

        public override bool Activate()
        {
            return ToggleServices(false);
        }

        public override string ActivateText()
        {
            return Properties.Resources.CLOSESVCS_ACTIVATE;
        }

        public override bool ResetDefault()
        {
            return true;
        }

        public override void OptimizerOptionsClick(object sender, object meta)
        {
            // Waits so the dialog sees the full service list and saved names.
            Task.WaitAny(loading);
            var cso = new CloseServicesOptions(this) { Owner = MainWindow.GetMainWindow };
            cso.ShowDialog();
        }

        public override bool RestoreCrash()
        {
            var rc = false;
            Task.WaitAny(loading);
            var input = Persistence.ReadEntries(Name);
            if (input != null)
            {
                foreach (var svcName in input)
                {
                    // Persisted names with no installed service are skipped.
                    var rec = ServicesList.FirstOrDefault(x=> x.ServiceName.Equals(svcName));
                    if (rec != null)
                    {
                        disableList.Add(rec, rec.SvcController.Status);
                    }
                }
                // Set whenever entries were read, even if none matched, so the next Activate stops
                // nothing until Deactivate runs.
                nonEssentialServicesRunning = false;
                rc = true;
            }
            // False only when ReadEntries returns null.
            return rc;
        }
    }
}
