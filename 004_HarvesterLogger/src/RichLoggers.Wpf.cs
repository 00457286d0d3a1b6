using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Harvester.Logger
{
    /// <summary>
    /// The WPF part of RichLoggers: one log control per logger name and instance, showing what
    /// that logger wrote from its start and every line it writes after.
    /// </summary>
    public partial class RichLoggers
    {
        /// <summary>
        /// This instance's controls by logger name. Typed Object so that loading RichLoggers for
        /// GetLogger needs no WPF type.
        /// </summary>
        private readonly Dictionary<String, Object> _controls = new Dictionary<String, Object>();

        /// <summary>
        /// Makes this instance's control for the named logger, so it is ready when the name is
        /// shown.
        /// </summary>
        public void InitLog(String logName)
        {
            GetLoggerControl(logName);
        }

        /// <summary>
        /// This instance's control for the named logger, made on first request; null for no name.
        /// </summary>
        public UIElement GetLoggerControl(String logName)
        {
            if (String.IsNullOrEmpty(logName))
                return null;

            Object control;
            if (!_controls.TryGetValue(logName, out control))
                _controls[logName] = control = new LogControl(logName);
            return (UIElement)control;
        }

        /// <summary>
        /// A list of the logger's lines that follows new lines to the end. Lines arrive on the
        /// writing thread and are added on the control's own.
        /// </summary>
        private class LogControl : ListBox
        {
            private readonly ObservableCollection<String> _shown = new ObservableCollection<String>();

            internal LogControl(String logName)
            {
                FontFamily = new FontFamily("Consolas, Courier New");
                ItemsSource = _shown;
                // The snapshot and the subscription are taken under one lock, so no line is lost
                // or shown twice.
                lock (SyncRoot)
                {
                    foreach (String line in GetLines(logName))
                        _shown.Add(line);
                    LineWritten += (name, line) =>
                    {
                        if (name == logName)
                            Dispatcher.BeginInvoke(new Action(() => Append(line)));
                    };
                }
            }

            private void Append(String line)
            {
                _shown.Add(line);
                ScrollIntoView(line);
            }
        }
    }
}
