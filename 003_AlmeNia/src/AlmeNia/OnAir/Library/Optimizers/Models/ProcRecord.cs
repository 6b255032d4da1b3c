namespace AlmeNia.OnAir.Library.Optimizers.Models;

using System;

/// <summary>
/// Process Record.
/// </summary>
public class ProcessRecord
{
    /// <summary>
    /// Gets or sets the window handle.
    /// </summary>
    public IntPtr WindowHandle { get; set; }

    /// <summary>
    /// Gets or sets the process id.
    /// </summary>
    public uint ProcessId { get; set; }

    /// <summary>
    /// Gets or sets the process name.
    /// </summary>
    public string ProcessName { get; set; }

    /// <summary>
    /// Gets or sets the process full path.
    /// </summary>
    public string FullPath { get; set; }

    /// <summary>
    /// Gets or sets the friendly name.
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is UWP.
    /// </summary>
    public bool IsUwp { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is DAW.
    /// </summary>
    public bool IsDAW { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is elevated.
    /// </summary>
    public bool IsElevated { get; set; }
}

public class ProcessRecMarshall
{
    /// <summary>
    /// Gets or sets a value indicating whether success.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the process name.
    /// </summary>
    public string ProcessName { get; set; }

    /// <summary>
    /// Gets or sets the process full path.
    /// </summary>
    public string FullPath { get; set; }

    /// <summary>
    /// Gets or sets the friendly name.
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is UWP.
    /// </summary>
    public bool IsUwp { get; set; }
}
