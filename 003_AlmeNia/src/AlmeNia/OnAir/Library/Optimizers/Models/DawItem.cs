/*
 * A named option entry that is never a group, with an on/off state and a title taken from the
 * constructor's description.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Models;

public class DawItem : Item
{
    private bool _isOn;

    public DawItem(string name, string desc)
    {
        Name = name;
        Title = desc;
    }

    public string Name { get; set; }

    public bool IsGroup => false;

    public bool HasOptions { get; set; }

    public string Title { get; set; }

    public string HelpText { get; set; }

    public bool IsOn { get => _isOn; set => _isOn = value; }
}
