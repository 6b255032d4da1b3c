/*
 * Entry contract: name, title, help text, on/off state, an options flag and a read-only group
 * flag.
 */
using System.Windows.Controls;

namespace AlmeNia.OnAir.Library
{
    public interface Item
    {
        string Name { get; set; }
        bool IsGroup { get; }
        bool HasOptions { get; set; }
        string Title { get; set; }
        string HelpText { get; set; }
        bool IsOn { get; set; }

    }
}
