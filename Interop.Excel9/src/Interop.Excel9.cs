/*
 * Declares delegate types for application-level workbook events, hidden from COM, whose parameters
 * are marshaled in from COM callers as interfaces or IDispatch objects.
 */
namespace Interop.Excel9
{
    using Microsoft.Vbe.Interop;
    using Office;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Cancel is passed by reference, so a value the handler assigns is seen by the caller.
    /// </summary>
    [ComVisible(false)]
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] Workbook Wb, [In] bool SaveAsUI, [In] ref bool Cancel);

    [ComVisible(false)]
    public delegate void AppEvents_WorkbookDeactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] Workbook Wb);

    /// <summary>
    /// Sh arrives as a late-bound IDispatch object, so handlers must cast it themselves.
    /// </summary>
    [ComVisible(false)]
    public delegate void AppEvents_WorkbookNewSheetEventHandler([In, MarshalAs(UnmanagedType.Interface)] Workbook Wb, [In, MarshalAs(UnmanagedType.IDispatch)] object Sh);

    [ComVisible(false)]
    public delegate void AppEvents_WorkbookOpenEventHandler([In, MarshalAs(UnmanagedType.Interface)] Workbook Wb);
}
