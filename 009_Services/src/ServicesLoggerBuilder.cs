using System.Diagnostics;

namespace Services
{
    public class ServicesLoggerBuilder
    {
        internal static readonly Logger Shared = LoggerFactory<ServicesLoggerBuilder>.GetLogger<ServicesLoggerBuilder>();

        internal static Logger Get()
        {
            try
            {
                // Frame 1 is the caller of Get, so the logger is named after the calling class.
                var classType = new StackTrace().GetFrame(1).GetMethod().ReflectedType;
                return LoggerFactory<ServicesLoggerBuilder>.GetLogger(classType);
            }
            catch
            {
                return Shared;
            }
        }
    }
}
