/*
 * Shows one named log inside the control's grid: each change of LogName clears the grid and adds
 * the control that this box's RichLoggers returns for the new name, if it returns one. InitLog
 * hands a name to that same RichLoggers instance.
 */
using Harvester.Logger;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace Harvester.Controls
{
    internal class ItemValuesList<T>
    {

    }


    /// <summary>
    /// Логика взаимодействия для LogBox.xaml
    /// </summary>
    public partial class LogBox : UserControl
    {
        /// <summary>
        /// The callback runs only when the effective value changes, so assigning the same name
        /// again does not rebuild the grid.
        /// </summary>
        public static readonly DependencyProperty LogNameProperty = DependencyProperty.Register("LogName",
            typeof(string), typeof(LogBox), new UIPropertyMetadata(null, LogNameChanged));
      

        RichLoggers richLoggers = new RichLoggers();

        public LogBox()
        {
            InitializeComponent();
        }



        public string LogName
        {
            get { return (string)GetValue(LogNameProperty); }
            set { SetValue(LogNameProperty, value); }
        }

        internal void InitLog(string logName)
        {
            richLoggers.InitLog(logName);
        }

        static void LogNameChanged(DependencyObject d,
                                      DependencyPropertyChangedEventArgs e)
        {


            LogBox o = (LogBox)d;
            // Clearing comes first, so a name with no control leaves the box empty instead of
            // still showing the previous log.
            o.Grid.Children.Clear();

            var control = o.richLoggers.GetLoggerControl(o.LogName);

            if (control != null)
            {
                o.Grid.Children.Add(control);
            }



        }
    }
}
