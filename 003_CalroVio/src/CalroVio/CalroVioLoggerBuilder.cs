using Services;

namespace CalroVio
{
    /// <summary>
    /// Loggers of the pages, named after the class that asks, as MisalioCoreLoggerBuilder.Get does.
    /// </summary>
    public class CalroVioLoggerBuilder : MisalioCoreLoggerBuilder
    {
        internal static new readonly Logger Shared = LoggerFactory<CalroVioLoggerBuilder>.GetLogger<CalroVioLoggerBuilder>();
    }
}
