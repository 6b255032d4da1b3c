/*
 * Code-behind for a window where the user chooses which running processes to exclude and can add
 * names by hand. Checkbox state lives in the shared
 * Locator.AppsViewModel.ProcessExclusionsOptions. Changes are pushed into the CloseAppsSansDAW
 * option and saved through its WriteOptions.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Options;

using System;
using System.Windows;
using System.Windows.Controls;
using AlmeNia.OnAir.Library.Optimizers.Models;

public partial class RunningApps : Window
{
    RunningAppsModel model;
    CloseAppsSansDAW optItem;
    public RunningApps(CloseAppsSansDAW oi)
    {
        InitializeComponent();

        model = new RunningAppsModel();
        // GetRunningProgramsWithExclusions receives the shared view model's lists, which the
        // window then binds to as its DataContext.
        model.GetRunningProgramsWithExclusions(Locator.AppsViewModel.ProcessExclusionsOptions, Locator.AppsViewModel.ExclusionProcs);

        DataContext = Locator.AppsViewModel;

        optItem = oi;
    }

    private void ButtonExclude_Click(object sender, RoutedEventArgs e)
    {
        // Every entry is applied, checked ones added and unchecked ones removed, so the saved
        // exclusions follow the list as shown.
        foreach (AppRecord r in Locator.AppsViewModel.ProcessExclusionsOptions)
        {
            if (r.IsChecked)
            {
                optItem.AddExclusionProc(r.ProcName);
            }
            else
            {
                optItem.RemoveExclusionProc(r.ProcName);
            }
        }
        optItem.WriteOptions();
        Close();
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ButtonAdd_Click(object sender, RoutedEventArgs e)
    {
        InputBox.Visibility = Visibility.Visible;
        InputTextBox.Text = String.Empty;
    }

    private void ButtonYes_Click(object sender, RoutedEventArgs e)
    {
        InputBox.Visibility = Visibility.Collapsed;

        string newValue = InputTextBox.Text.ToLower();
        // Replace removes every .exe occurrence, so Notepad.EXE becomes notepad before the suffix
        // is added back once.
        newValue = newValue.Replace(".exe", String.Empty);
        if (!string.IsNullOrWhiteSpace(newValue))
        {
            // Exclusions are kept as the process names that Activate compares: "name.exe".
            string procName = newValue + ".exe";
            foreach (AppRecord r in Locator.AppsViewModel.ProcessExclusionsOptions)
            {
                if (r.ProcName.Equals(procName))
                {
                    // A duplicate leaves the options unchanged, and the input box has already been
                    // hidden.
                    return; // record already exists
                }
            }
            optItem.AddExclusionProc(procName);
            optItem.WriteOptions();
            Locator.AppsViewModel.ProcessExclusionsOptions.Add(new AppRecord { FriendlyName = procName, ProcName = procName, IsChecked = true });
        }
    }

    private void ButtonNo_Click(object sender, RoutedEventArgs e)
    {
        InputBox.Visibility = Visibility.Collapsed;
    }
}
