/*
 * Builds a list of processes that own visible, titled desktop windows, with one record per process
 * name. QueryProcsProcess replaces the collection and starts window enumeration, and DesktopProc
 * handles each reported window. A process that can be opened is read from its module path and
 * version info. One refused with access denied is looked up through Locator.A5ClientService, with
 * a wait of up to one second. UWP windows get their package family name from UWP_PackageName,
 * which walks child windows using EnumChildrenProc and two fields as shared state.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Models;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Application Processes Model.
/// </summary>
public class ProcsModel
{
    private const string ApplicationFrameHost = "ApplicationFrameHost.exe";
    private string uwpLocation;
    /// <summary>
    /// Replaced rather than cleared on each QueryProcsProcess call, so a collection returned
    /// earlier keeps its old contents.
    /// </summary>
    private ObservableCollection<ProcessRecord> processRecords;
    /// <summary>
    /// childPid and ownerPid are set by UWP_PackageName and then read or overwritten by
    /// EnumChildrenProc during one child-window enumeration.
    /// </summary>
    private uint childPid;
    private uint ownerPid;

    private static string[] hiddenExclusionProcs = new string[] 
    { 
        "textinputhost.exe" ,
        "systemsettings.exe" ,
        "explorer.exe" ,
        "default ime.exe" ,
        "msctfime ui.exe"
    }; // processes not to list


    /// <summary>
    /// Initializes a new instance of the <see cref="ProcsModel"/> class.
    /// </summary>
    public ProcsModel()
    {
        this.uwpLocation = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\WindowsApps");
    }

    /// <summary>
    /// Gets the process records.
    /// </summary>
    public ObservableCollection<ProcessRecord> ProcessRecords
    {
        get { return this.processRecords; }
    }

    /// <summary>
    /// Fills the ProcessRecords observable collection.
    /// </summary>
    /// <returns>Collection of process records.</returns>
    public ObservableCollection<ProcessRecord> QueryProcsProcess()
    {
        this.processRecords = new ObservableCollection<ProcessRecord>();
        OptHelper.EnumDesktopWindows(IntPtr.Zero, new OptHelper.EnumWindowsProc(this.DesktopProc), IntPtr.Zero);
        return this.processRecords;
    }

    /// <summary>
    /// Enumerates Windows Callback method.
    /// </summary>
    /// <param name="hWnd">Window Handle.</param>
    /// <param name="lParam">Application defined value.</param>
    /// <returns>Success.</returns>
    ///
    private bool DesktopProc(IntPtr hWnd, IntPtr lParam)
    {
        // Every path returns true, so enumeration carries on past windows that are skipped or
        // fail.
        if (OptHelper.IsWindowVisible(hWnd))
        {
            StringBuilder sbTitle = new StringBuilder(256);
            OptHelper.GetWindowText(hWnd, sbTitle, 256); // Get window's title

            if (sbTitle.Length > 0)  // no title equal nothing
            {
                var lowerTitle = sbTitle.ToString().ToLower();
                var lowerProcName = string.Empty;

                // These IME helper windows are skipped by their title before any process handle is
                // opened.
                if (lowerTitle == "default ime" || lowerTitle == "msctfime ui")
                {
                    return true;
                }

                OptHelper.GetWindowThreadProcessId(hWnd, out uint procId); // Get window's process pid        
                IntPtr hProc = OptHelper.OpenProcess(0x0400 | 0x0010, false, procId); // Gets a handle to the process: 0x0400 query information, 0x0010 vm read

                if (hProc == IntPtr.Zero) // open process has no handle or it is elevated
                {
                    ProcessRecMarshall elevatedResponse = null;
                    int dwError = OptHelper.GetLastError();
                    if (dwError == OptHelper.ACCESS_DENIED) // elevated process
                    {
                        ManualResetEvent ev = new ManualResetEvent(false);

                        Log.Error("Could not open process for title: " + lowerTitle + " because of error " + dwError);

                        Task.Run(async () =>
                        {
                            elevatedResponse = await this.GetElevatedAppInfo(hWnd, procId);
                            ev.Set();
                        });

                        // If the reply does not arrive within 1000 ms, elevatedResponse is still
                        // null when checked below and the window is skipped.
                        ev.WaitOne(1000); // don't wait forever
                    }

                    // A failed lookup, an error code other than access denied, or a timeout all
                    // lead to returning true with nothing added.
                    if (elevatedResponse is not null && elevatedResponse.Success)
                    {
                        lowerProcName = elevatedResponse.ProcessName.ToLower();
                      
                        if (Array.IndexOf(hiddenExclusionProcs, lowerProcName) == -1) // don't add excluded
                        {
                            // Only the first window seen for a process name produces a record,
                            // compared case-insensitively; later windows of the same program are
                            // ignored.
                            if (this.processRecords.FirstOrDefault(x => x.ProcessName.Equals(elevatedResponse.ProcessName, StringComparison.OrdinalIgnoreCase)) == null)
                            {
                                // IsDAW is true when the lowercased name exactly matches an entry
                                // in DawModel.DefaultDawProcs, for example reaper.exe.
                                ProcessRecord procRecord = new ProcessRecord
                                {
                                    WindowHandle = hWnd,
                                    ProcessId = procId,
                                    ProcessName = elevatedResponse.ProcessName.ToLower(),
                                    FullPath = elevatedResponse.FullPath,
                                    FriendlyName = elevatedResponse.FriendlyName,
                                    IsUwp = elevatedResponse.IsUwp,
                                    IsDAW = DawModel.DefaultDawProcs.FindIndex(x => x.Equals(lowerProcName)) != -1,
                                    IsElevated = true
                                };

                                this.processRecords.Add(procRecord);
                            }
                        }
                        
                    }

                    return true;
                }

                StringBuilder sbName = new StringBuilder(256);
                // A zero return means the path could not be read; the window is then skipped, but
                // the handle is still closed below.
                if (OptHelper.GetModuleFileNameEx(hProc, IntPtr.Zero, sbName, 256) != 0) // Get process name
                {
                    var fullName = sbName.ToString();
                    int i = fullName.LastIndexOf('\\');
                    // For example, C:\Apps\reaper.exe gives procName reaper.exe; a path without a
                    // backslash is used whole.
                    string procName = i != -1 ? fullName.Substring(i + 1) : fullName;
                    // A process counts as packaged if it lies under %ProgramFiles%\WindowsApps or
                    // is named ApplicationFrameHost.exe. The name test is case-sensitive against
                    // the module file name.
                    bool isUWP = fullName.StartsWith(this.uwpLocation) || procName.StartsWith(ApplicationFrameHost);
                    var fileDesc = FileVersionInfo.GetVersionInfo(fullName).FileDescription;
                    lowerProcName = procName.ToLower();

                    if (Array.IndexOf(hiddenExclusionProcs, lowerProcName) == -1)
                    { // don't bother with proc thats excluded
                        if (isUWP)
                        {
                            // For UWP records, FullPath holds the package family name instead of a
                            // file path, or an empty string when that name cannot be read.
                            fullName = this.UWP_PackageName(hWnd, procId);
                        }

                        if (this.processRecords.FirstOrDefault(x => x.ProcessName.Equals(procName, StringComparison.OrdinalIgnoreCase)) == null)
                        {
                            ProcessRecord procRecord = new ProcessRecord
                            {
                                WindowHandle = hWnd,
                                ProcessId = procId,
                                ProcessName = procName.ToLower(),
                                FullPath = fullName,
                                FriendlyName = fileDesc,
                                IsUwp = isUWP,
                                IsDAW = DawModel.DefaultDawProcs.FindIndex(x => x.Equals(lowerProcName)) != -1,
                                IsElevated = false
                            };

                            this.processRecords.Add(procRecord);
                        }
                    }
                }

                OptHelper.CloseHandle(hProc);
            }
        }

        return true;
    }

    //
    // Gets the package family name of the UWP app hosted by the window
    //
    private string UWP_PackageName(IntPtr hWnd, uint pID)
    {                       
        // Both fields start at the frame's pid, so if no child window belongs to another process,
        // the host's own package name is queried.
        this.ownerPid = this.childPid = pID;
        OptHelper.EnumChildWindows(hWnd, this.EnumChildrenProc, IntPtr.Zero);

        IntPtr hChild = OptHelper.OpenProcess(0x0400 | 0x0010, false, this.childPid); // 0x0400 query information, 0x0010 vm read
        // hChild could be zero because it could be elevated
        if (hChild == IntPtr.Zero)
        {
            return string.Empty;
        }
        StringBuilder sbName = new StringBuilder(256);
        uint sbLength = 256;
        int dwError = OptHelper.GetPackageFamilyName(hChild, ref sbLength, sbName);
        OptHelper.CloseHandle(hChild);
        // GetPackageFamilyName reports success as zero, and any other code yields an empty string.
        if(dwError != 0)
        {
            sbName.Clear();
        }
        return sbName.ToString();
    }

    private bool EnumChildrenProc(IntPtr hWnd, IntPtr lParam)
    {
        _ = OptHelper.GetWindowThreadProcessId(hWnd, out uint cPID);

        // The last child window owned by a different process wins, and its pid is taken as the
        // hosted app's process.
        if (cPID != this.ownerPid)
        {
            this.childPid = cPID;
        }

        return true;
    }

    private async Task<ProcessRecMarshall> GetElevatedAppInfo(IntPtr hWnd, uint procId)
    {
        // The window handle is passed as its 64-bit integer value along with the pid, and the
        // service's reply is returned as it is.
        return await Locator.A5ClientService.GetElevatedAppInfo(hWnd.ToInt64(), procId);
    }
}
