/*
 * Fills a caller-owned collection with AppRecord entries for the running processes, sorted by
 * process name. GetRunningProgramsWithExclusions empties the collection and reads processes
 * through ProcsModel. It skips the names listed here and those in DawModel.DefaultDawProcs.
 * Entries found in procsExcluded are marked checked, and SortByProcName then reorders the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AlmeNia.OnAir.Library.Optimizers.Models
{
    public class RunningAppsModel
    {
        /// <summary>
        /// These are matched against the lower-cased process name, so they must be written in lower
        /// case.
        /// </summary>
        string[] AppsToExclude = new string[]
        {
            "onair.exe",
            "applicationframehost.exe"

        };

        public RunningAppsModel()
        {
        }

        public void GetRunningProgramsWithExclusions(ObservableCollection<AppRecord> exclusionOptions,
            ObservableCollection<string> procsExcluded)
        {

            if (exclusionOptions.Count > 0)
            {
                exclusionOptions.Clear();
            }

            var procsModel = new ProcsModel();
            var queryProcs = procsModel.QueryProcsProcess();

            foreach (var proc in queryProcs)
            {    
                var procLower = proc.ProcessName.ToLower();
                if (AppsToExclude.Contains(procLower) || DawModel.DefaultDawProcs.Contains(procLower))
                {
                    continue;
                }        

                // This is an exact, case-sensitive match against the lowered name, so
                // procsExcluded entries only match if they are lower case.
                var isExcluded = procsExcluded.FirstOrDefault(x => x.Equals(procLower)) != null;

                // An empty or null friendly name falls back to the lowered process name.
                exclusionOptions.Add(new AppRecord()
                {
                    FriendlyName = string.IsNullOrEmpty(proc.FriendlyName) ? procLower : proc.FriendlyName,
                    ProcName = procLower,
                    IsChecked = isExcluded
                });
            }

            SortByProcName(exclusionOptions);
        }

        /// <summary>
        /// Clears the collection and adds the records back in ProcName order, so the same
        /// collection instance is kept.
        /// </summary>
        public static void SortByProcName(ObservableCollection<AppRecord> observableCollection)
        {
            List<AppRecord> sortedList = observableCollection.OrderBy(x => x.ProcName).ToList();
            observableCollection.Clear();
            foreach (AppRecord r in sortedList)
            {
                observableCollection.Add(r);
            }
        }      
    }
}
