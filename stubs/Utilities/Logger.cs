// Stand-in for the agent's logger: each call writes one line to the standard error stream.
using System;

namespace Torritix.SupportAssist.Client.Logger
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    public static class LogManager
    {
        /// <summary>When the last line was written.</summary>
        public static DateTime LastWriteUtc { get; private set; } = DateTime.UtcNow;

        public static ILogger GetLogger(Type type, string name = null) => new ConsoleLogger(name ?? type.Name);

        private sealed class ConsoleLogger : ILogger
        {
            private readonly string _name;
            public ConsoleLogger(string name) { _name = name; }
            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Warning(string message) => Write("WARN", message);
            public void Error(string message) => Write("ERROR", message);
            private void Write(string level, string message)
            {
                LastWriteUtc = DateTime.UtcNow;
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} [{_name}] {message}");
            }
        }
    }
}
