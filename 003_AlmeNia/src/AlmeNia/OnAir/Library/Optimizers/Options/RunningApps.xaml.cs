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

        DataContext = model;

        optItem = oi;
    }

    private void ButtonExclude_Click(object sender, RoutedEventArgs e)
    {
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

        bool discarded = false;
        string newValue = InputTextBox.Text.ToLower();
        newValue = newValue.Replace(".exe", String.Empty);
        if (!string.IsNullOrWhiteSpace(newValue))
        {
            foreach (AppRecord r in Locator.AppsViewModel.ProcessExclusionsOptions)
            {
                if (r.Equals(newValue))
                {
                    discarded = true; // record already exists
                    return;
                }
            }
        }
    }

    private void ButtonNo_Click(object sender, RoutedEventArgs e)
    {
        InputBox.Visibility = Visibility.Collapsed;
    }
}
