using System.Windows.Forms;

namespace IxleRia.SolreLin
{
    /// <summary>
    /// Common base of the IxleRia tab controls; RwImageTabControl adds the owner-drawn image tabs.
    /// </summary>
    public class RwTabControl : TabControl
    {
    }
}
