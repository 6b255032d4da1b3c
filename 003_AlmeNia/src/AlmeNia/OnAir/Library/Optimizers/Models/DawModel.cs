/*
 * Holds static default data for recognising DAW programs: a list of executable names and a map
 * from each name to a display name. ProcsModel matches lowercased process names against the list
 * to set IsDAW.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Models;

using System.Collections.Generic;

public class DawModel
{
    public const string Daw_SubMenu = "DawSubMenu_";
    public const string More_Options = "MoreOptions_";

    /// <summary>
    /// Entries are lowercase executable names, and the match in ProcsModel is exact and
    /// case-sensitive, so any new entry must also be lowercase.
    /// </summary>
    private static List<string> defDawProcs = new List<string>
        {
            "reaper.exe",
            "audacity.exe",
            "ableton.exe",
            "protools.exe",
            "fltools.exe",
            "studio one.exe",
            "mixbus32c.exe",
            "cubase12.exe",
            "bitwig studio.exe",
            "reason.exe",
            "motu.exe",
            "cakewalk.exe",
            "jamstudio.exe"
        };

    private static Dictionary<string, string> defDawPairs = new Dictionary<string, string>
        {
            { "reaper.exe", "Reaper" },
            { "audacity.exe", "Audacity" },
            { "ableton.exe", "Ableton Live" },
            { "protools.exe", "Pro Tools" },
            { "fltools.exe", "FL Studio" },
            { "studio one.exe", "PreSonus Studio One" },
            { "mixbus32c.exe", "Harrison MixBus32C" },
            { "cubase12.exe", "Steinberg Cubase 12" },
            { "bitwig studio.exe", "Bitwig Studio" },
            { "reason.exe", "Propellerhead Reason" },
            { "motu.exe", "MOTU Digital Performer" },
            { "cakewalk.exe", "Cakewalk" },
            { "jamstudio.exe", "Jam Studio" },
        };

    public DawModel()
    {
    }

    /// <summary>
    /// Both getters return the shared static instances, so a change made by one caller is seen by
    /// every other user.
    /// </summary>
    public static List<string> DefaultDawProcs { get => defDawProcs; }
    public static Dictionary<string, string> DefaultDawPairs { get => defDawPairs; }
}
