using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// A test opened by a TroubleshootCell; after it closes, the cell shows the labels it returns.
    /// </summary>
    public class TroubleshootCellForm : Form
    {
        public virtual (Label status, Label message) GetResult()
        {
            return (null, null);
        }
    }
}
