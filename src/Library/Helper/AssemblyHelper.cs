/*
 * Names and versions come from the entry assembly, falling back to this library's own assembly
 * when GetEntryAssembly returns null.
 */
using System.Reflection;

namespace Library.Helper
{
    public static class AssemblyHelper
    {
        public static string GetName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name ?? Assembly.GetExecutingAssembly().GetName().Name;
        }

        public static string GetVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }
    }
}
