using log4net;
using log4net.Config;

namespace SCADA.CommonLib.LoggerHelper
{
    /// <summary>
    /// Hands out named log4net loggers.
    /// </summary>
    public static class Logger
    {
        private static readonly object _SyncRoot = new object();

        /// <summary>
        /// Where the hosting program has not configured log4net, the first call configures it to
        /// write to the console; a program's own configuration is left as it is.
        /// </summary>
        public static ILog CreateLogger(string name)
        {
            lock (_SyncRoot)
            {
                if (!LogManager.GetRepository().Configured)
                {
                    BasicConfigurator.Configure();
                }
            }
            return LogManager.GetLogger(name);
        }
    }
}
