using System;

namespace Services
{
    /// <summary>
    /// Receives every logger's lines; the targets are shared by all loggers, whatever their tag.
    /// </summary>
    public abstract class LogTarget
    {
        public abstract void Write(string level, string tag, string message);
    }

    /// <summary>
    /// The target used until LoggerFactory.Init names others: errors go to standard error.
    /// </summary>
    public class ConsoleErrorLogTarget : LogTarget
    {
        public override void Write(string level, string tag, string message)
        {
            if (level == "E")
            {
                Console.Error.WriteLine($"{level}/{tag}: {message}");
            }
        }
    }

    public class Logger
    {
        internal static LogTarget[] Targets = [new ConsoleErrorLogTarget()];

        private readonly string _tag;

        public Logger(string tag)
        {
            _tag = tag;
        }

        public void Debug(string message) => Write("D", message);
        public void Info(string message) => Write("I", message);
        public void Error(string message) => Write("E", message);
        public void Error(Exception e) => Write("E", e.ToString());

        private void Write(string level, string message)
        {
            foreach (var target in Targets)
            {
                target.Write(level, _tag, message);
            }
        }
    }

    /// <summary>
    /// Makes loggers named after a class; TTag is the library that asks for them.
    /// </summary>
    public static class LoggerFactory<TTag>
    {
        public static Logger GetLogger<T>() => GetLogger(typeof(T));

        public static Logger GetLogger(Type type) => new Logger(type?.Name ?? typeof(TTag).Name);

        public static void Init(params LogTarget[] targets)
        {
            Logger.Targets = targets;
        }
    }
}
