/*
 * Keeps the form passed to Init in a static field that any code can read.
 */
using System.Windows.Forms;

namespace Tool
{
    public static class ToolInit
    {
        public static Form formMain = null;

        public static void Init(Form form)
        {
            formMain = form;
        }
    }
}
