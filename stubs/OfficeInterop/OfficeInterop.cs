// Stand-in for the Office 2000 interop assemblies that Interop.Excel9 builds against: Excel 9's
// Workbook and the namespaces Office and Microsoft.Vbe.Interop that its usings name. No package
// serves these assemblies and Excel is a host program that is not rebuilt, so these are empty
// types: nothing in the project calls a member of them.
namespace Interop.Excel9
{
    /// <summary>
    /// An Excel workbook as the application events hand it to their handlers.
    /// </summary>
    public interface Workbook
    {
    }
}

namespace Office
{
    public interface CommandBars
    {
    }
}

namespace Microsoft.Vbe.Interop
{
    public interface VBProject
    {
    }
}
