/*
 * Loggers are looked up in this library assembly's log4net repository under the given name.
 */
namespace Library.Helper
{
    public static class LogHelper
    {
        public static log4net.ILog GetLogger(string name)
        {
            return log4net.LogManager.GetLogger(typeof(LogHelper).Assembly, name);
        }
    }
}
