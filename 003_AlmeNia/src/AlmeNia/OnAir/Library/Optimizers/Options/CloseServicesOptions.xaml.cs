/*
 * Lets the user change which services the CloseServices object treats as non-essential, and shows
 * that same object as its data context. Add and Delete only set temporary marks on the selected
 * records and ask the object to refresh its lists. OK turns each record's marks into its new
 * non-essential state, writes the options and closes, and OnClosed then clears every mark.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Options;

using System;
using System.Linq;
using System.Windows;
using AlmeNia.OnAir.Library.Optimizers.Models;

/// <summary>
/// Edits the non-essential services: Add and Delete mark the records, OK applies and saves the
/// marks, and closing otherwise drops them.
/// </summary>
public partial class CloseServicesOptions : Window
{
    private readonly CloseServices optItem;

    public CloseServicesOptions(CloseServices oi)
    {
        InitializeComponent();
        optItem = oi;
        DataContext = oi;
        Title = Properties.Resources.SERVICE_OPTIONS;
        ServicesTitle.Text = Properties.Resources.INSTALLED_SERVICES;
        NonEssentialTitle.Text = Properties.Resources.SERVICES;
        AddButton.Content = Properties.Resources.ADD;
        DeleteButton.Content = Properties.Resources.DELETE;
        OkButton.Content = Properties.Resources.OK_TEXT;
        CancelButton.Content = Properties.Resources.CANCEL_TEXT;
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        foreach (var rec in ServicesBox.SelectedItems.Cast<ServiceRecord>())
        {
            rec.TemporaryAdd = true;
            // Each button sets its own mark and clears the other, so a record never holds both and
            // the last button pressed wins.
            rec.TemporaryDelete = false;
        }
        optItem.UpdateList();
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        foreach (var rec in NonEssentialBox.SelectedItems.Cast<ServiceRecord>())
        {
            rec.TemporaryDelete = true;
            rec.TemporaryAdd = false;
        }
        optItem.UpdateList();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        foreach (var rec in optItem.ServicesList)
        {
            // For example, a non-essential record marked for deletion gets false, an unmarked
            // non-essential one keeps true, and any record marked for adding gets true.
            optItem.SetNonEssential(rec, (rec.NonEssential && !rec.TemporaryDelete) || rec.TemporaryAdd);
        }
        optItem.WriteOptions();
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        foreach (var rec in optItem.ServicesList)
        {
            // This runs after OK as well, because Close raises Closed, and OK has already applied
            // the marks by then.
            rec.TemporaryAdd = rec.TemporaryDelete = false;
        }
        optItem.UpdateList();
        base.OnClosed(e);
    }
}
