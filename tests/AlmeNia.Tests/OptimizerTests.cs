/*
 * Drives the optimizer view model the way the App does: starting and stopping through one command,
 * storing and rereading the on/off switches, recovering state that a crashed run left active, and
 * storing CloseAppsSansDAW's exclusion list. Join connects the service client through Setup,
 * attaches a new OnAirOptimizer, and switches on only the named optimizers. Every test reads and
 * writes the one persistence store that Setup opens, and Setup's assembly attribute makes the
 * tests run one at a time.
 */
using AlmeNia.OnAir.Library;
using AlmeNia.OnAir.Library.Optimizers;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AlmeNia.Tests
{
    public class OptimizerTests
    {
        /// <summary>
        /// The view model and optimizer joined as the App joins them, with only the optimizers
        /// named switched on: the others end in Windows calls that aren't here.
        /// </summary>
        internal static OptViewModel Join(params string[] switchedOn)
        {
            // Reading Client starts the service and joins the client on first use only; the value
            // itself is discarded.
            _ = Setup.Client;
            var optvm = Locator.OptViewModel;
            optvm.Optimizer = new OnAirOptimizer(optvm, false);
            foreach (var item in optvm.ListOptimizers)
            {
                item.IsOn = switchedOn.Contains(item.Name);
            }
            return optvm;
        }

        [Fact]
        public void StartWritesOnOffAndStopUndoesIt()
        {
            var optvm = Join("CloseServices");
            var states = new List<bool>();
            // The list records each StateChanged argument in order, so the last assertion expects
            // exactly one true from the start and one false from the stop.
            optvm.StateChanged += (s, on) => states.Add(on);
            Assert.Equal(1, optvm.Optimizer.GetNumberOptimizersSet());

            // The same command both starts and stops. Each run is awaited through WaitForEvent for
            // up to 30000 ms before the state is checked.
            optvm.StartOptimizerCommand.Execute(null);
            Assert.True(optvm.Optimizer.WaitForEvent(30000));
            Assert.True(optvm.Optimizer.IsActive);
            Assert.True(optvm.IsChecked);
            // Item2 of ReadSetting is the stored value as text.
            Assert.Equal("True", Setup.Persistence.ReadSetting("OnOff").Item2);

            optvm.StartOptimizerCommand.Execute(null);
            Assert.True(optvm.Optimizer.WaitForEvent(30000));
            Assert.False(optvm.Optimizer.IsActive);
            Assert.Equal("False", Setup.Persistence.ReadSetting("OnOff").Item2);
            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public void SwitchesAreStoredAndReadBack()
        {
            var optvm = Join("CloseServices", "Animations");
            var items = optvm.ListOptimizers;
            items.First(i => i.Name == "Animations").IsOn = false;
            // Animations still reads back as off, so setting IsOn must have stored the switch and
            // not only changed it in memory.
            items.ForEach(i => i.ReadIsOn());
            Assert.Equal(new[] { "CloseServices" }, items.Where(i => i.IsOn).Select(i => i.Name));
            // The test expects the group switch to be off while not every member is on, and
            // setting it on to switch every category action on.
            Assert.False(optvm.ActionGroupOptimizer.IsOn);

            optvm.ActionGroupOptimizer.IsOn = true;
            Assert.All(optvm.CategoryActions, i => Assert.True(i.IsOn));
            Assert.True(optvm.ActionGroupOptimizer.IsOn);
        }

        [Fact]
        public void StateLeftActiveIsRestoredAndUndoneByTheNextStop()
        {
            var optvm = Join("CloseServices", "FastBoot");
            var db = Setup.Persistence;
            // What a run that crashed while active left behind.
            Assert.True(Locator.A5ClientService.ActivateFastBoot().Result);
            // These writes copy the entries an active run leaves behind: an empty FastBoot entry,
            // a CloseServices entry naming a stopped service, and OnOff set to True.
            db.WriteEntry("FastBoot", string.Empty);
            db.WriteEntry("CloseServices", "Spooler");
            db.UpsertSetting("OnOff", "True");

            // The App's start with OnOff found True.
            optvm.IsChecked = true;
            // With IsActive set, the next command run is a stop. That stop must undo the restored
            // entries: the CloseServices list is emptied, the FastBoot entry is removed, and
            // HiberbootEnabled is back at 1.
            optvm.Optimizer.IsActive = true;
            optvm.RestoreFromCrash();

            optvm.StartOptimizerCommand.Execute(null);
            Assert.True(optvm.Optimizer.WaitForEvent(30000));
            Assert.Empty(db.ReadEntries("CloseServices"));
            Assert.Null(db.ReadEntry("FastBoot"));
            Assert.Equal(1, ServiceTests.Hiberboot());
            Assert.Equal("False", db.ReadSetting("OnOff").Item2);
        }

        [Fact]
        public void ExclusionListIsWrittenAndReadBackByANewInstance()
        {
            // Removing the optimizer's stored settings first makes the test start with no
            // exclusions.
            Setup.Persistence.RemovePrefixSettings("CloseAppsSansDAW-");
            var exclusions = Locator.AppsViewModel.ExclusionProcs;
            var apps = new CloseAppsSansDAW();
            apps.AddExclusionProc("studio.exe");
            apps.WriteOptions();
            apps.RemoveExclusionProc("studio.exe");

            // The test expects a new instance to read the stored options and put studio.exe back
            // into the AppsViewModel list that the remove call above had emptied.
            new CloseAppsSansDAW();
            Assert.Contains("studio.exe", exclusions);

            apps.RemoveExclusionProc("studio.exe");
            apps.WriteOptions();
            // The stored setting name is the prefix "CloseAppsSansDAW-Excl-" followed by the
            // process name.
            Assert.DoesNotContain("CloseAppsSansDAW-Excl-studio.exe", new CloseAppsSansDAW().ReadOptions());
            Assert.DoesNotContain("studio.exe", exclusions);
        }
    }
}
