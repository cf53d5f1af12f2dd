/*
 * Hands out loggers from a LoggerFactory keyed by this builder. Init passes the log targets,
 * Shared is one fixed logger, and Get reads the stack to find the calling method's class and
 * returns a logger for that class.
 */
using System.Diagnostics;
using Utils;

namespace Services
{
    public class MisalioCoreLoggerBuilder
    {
        internal static readonly Logger Shared = LoggerFactory<MisalioCoreLoggerBuilder>.GetLogger<MisalioCoreLoggerBuilder>();

        internal static Logger Get()
        {
            try
            {
                var trace     = new StackTrace();
                // Frame 1 is the method that called Get. If any step here throws, Get returns
                // Shared instead.
                var frame     = trace.GetFrame(1);
                var method    = frame.GetMethod();
                var classType = method.ReflectedType;
                return LoggerFactory<MisalioCoreLoggerBuilder>.GetLogger(classType);
            }
            catch
            {
                return Shared;
            }
        }

        public static void Init(params LogTarget[] targets)
        {
            LoggerFactory<MisalioCoreLoggerBuilder>.Init(targets);
        }
    }
}
