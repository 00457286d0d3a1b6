using System;
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Harvester.Logger
{
    /// <summary>
    /// Named logs of the program. GetLogger hands out NLog loggers and makes sure every line they
    /// write, and the "exception" logger's, is kept in memory by logger name, so a log control made
    /// later can show a log from its start. This part loads no WPF types: HarvesterBrowser calls
    /// GetLogger under Mono.
    /// </summary>
    public partial class RichLoggers
    {
        /// <summary>
        /// Guards the lines and LineWritten. Taken around GetLines plus a LineWritten subscription,
        /// it lets a log control start from a snapshot without losing or doubling a line.
        /// </summary>
        internal static readonly Object SyncRoot = new Object();

        private static readonly Dictionary<String, List<String>> _lines = new Dictionary<String, List<String>>();

        private static LinesTarget _target;

        /// <summary>
        /// Raised on the writing thread, inside SyncRoot, with the logger name and the formatted line.
        /// </summary>
        internal static event Action<String, String> LineWritten;

        /// <summary>
        /// The first call adds the in-memory target to NLog's configuration for every logger and
        /// level; targets and rules already configured stay.
        /// </summary>
        public static NLog.Logger GetLogger(String name)
        {
            lock (SyncRoot)
            {
                if (_target == null)
                {
                    _target = new LinesTarget { Name = "RichLoggers", Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:inner= ${exception}}" };

                    var config = LogManager.Configuration ?? new LoggingConfiguration();
                    config.AddRule(LogLevel.Trace, LogLevel.Fatal, _target, "*");
                    LogManager.Configuration = config;
                }
            }

            return LogManager.GetLogger(name);
        }

        /// <summary>
        /// A copy of the lines the named logger has written so far; empty for an unknown name.
        /// </summary>
        internal static List<String> GetLines(String name)
        {
            lock (SyncRoot)
            {
                List<String> lines;
                return _lines.TryGetValue(name, out lines) ? new List<String>(lines) : new List<String>();
            }
        }

        private static void Add(String name, String line)
        {
            lock (SyncRoot)
            {
                List<String> lines;
                if (!_lines.TryGetValue(name, out lines))
                    _lines[name] = lines = new List<String>();
                lines.Add(line);

                if (LineWritten != null)
                    LineWritten(name, line);
            }
        }

        /// <summary>
        /// NLog target that hands each formatted event to RichLoggers.
        /// </summary>
        private class LinesTarget : TargetWithLayout
        {
            protected override void Write(LogEventInfo logEvent)
            {
                Add(logEvent.LoggerName, RenderLogEvent(Layout, logEvent));
            }
        }
    }
}
