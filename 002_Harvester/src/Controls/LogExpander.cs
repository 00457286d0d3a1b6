/*
 * LogExpander is a RowExpander whose content is a LogBox, and its own LogName is bound to the
 * box's LogName, so setting the name on the expander changes the log shown. LogConnection adds an
 * Items list of connections. Each time Items is replaced, it unhooks from the old list and hooks
 * the new list's CollectionChanged. Every connection then added has its LogName passed to the
 * LogBox's InitLog.
 */
using System.Windows;
using System.Windows.Data;
using Harvester.core;

namespace Harvester.Controls
{
    public class LogExpander : RowExpander
    {
        protected LogBox _logBox = new LogBox();

        public static readonly DependencyProperty LogNameProperty = DependencyProperty.Register("LogName",
            typeof(string), typeof(LogExpander), new UIPropertyMetadata(null));


        public LogExpander()
        {
            InitializeComponent();

            Content = _logBox;


            // With this binding, a change to LogName on this control reaches LogBox.LogName and
            // runs the box's change callback, which swaps the displayed log.
            Binding binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("LogName"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(_logBox, LogBox.LogNameProperty, binding);


        }

        public string LogName
        {
            get { return (string)GetValue(LogNameProperty); }
            set { SetValue(LogNameProperty, value); }
        }
    }

    class LogConnection : LogExpander
    {
        /// <summary>
        /// The default list is created once, at registration, and is shared by every LogConnection
        /// whose Items is never set. ConnectionsChanged does not run for a default value, so no
        /// handler is attached until Items is assigned.
        /// </summary>
        public static readonly DependencyProperty ConnectionsProperty = DependencyProperty.Register("Items",
            typeof(ConnectionsList), typeof(LogConnection), new UIPropertyMetadata(new ConnectionsList(), ConnectionsChanged));


        public ConnectionsList Items
        {
            get { return GetValue(ConnectionsProperty) as ConnectionsList; }
            set { SetValue(ConnectionsProperty, value); }
        }


        void BindItems()
        {
            Items.CollectionChanged += Items_CollectionChanged;
        }

        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for Remove and Reset, which bring no names to initialise.
            if (e.NewItems == null)
            {
                return;
            }

            // Each added item is cast to ConnectionModel, and its LogName is passed to the LogBox
            // so that RichLoggers is given that name.
            foreach (ConnectionModel item in e.NewItems)
            {
                _logBox.InitLog(item.LogName);
            }
        }


        static void ConnectionsChanged(DependencyObject d,
                                      DependencyPropertyChangedEventArgs e)
        {

            LogConnection o = (LogConnection)d;

            // The previous list no longer reaches this control.
            if (e.OldValue != null)
                ((ConnectionsList)e.OldValue).CollectionChanged -= o.Items_CollectionChanged;

            o.BindItems();
        }
    }
}
