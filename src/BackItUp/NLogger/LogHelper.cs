using log4net;

namespace BackItUp.NLogger
{
    /// <summary>
    /// Shared log4net loggers; the host application configures log4net.
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog DefaultLogger = LogManager.GetLogger("DefaultLogger");
    }
}
