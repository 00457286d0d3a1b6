/*
 * A collapsible row with headers, an optional checkbox and an optional splitter, each exposed as a
 * dependency property so it can be set or bound. Changes to IsExpanded and to IsCheckBoxChecked
 * both run one instance check. That check sets IsExpanded back to false while the checkbox is
 * unchecked and IsAutoCollapse is on. FillAutoConverter works with ExpandedHeight, turning an Auto
 * height into one star and passing any other height through.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Harvester.Controls
{
    /// <summary>
    /// Логика взаимодействия для RowExpander.xaml
    /// </summary>
    public partial class RowExpander : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
            typeof(string), typeof(RowExpander), new UIPropertyMetadata(null));

        public static readonly DependencyProperty Header1Property = DependencyProperty.Register("Header1",
            typeof(string), typeof(RowExpander), new UIPropertyMetadata(null));

        /// <summary>
        /// new GridLength() is Auto with value 0, because GridUnitType.Auto is the enum's zero
        /// value, so an unset ExpandedHeight is one that FillAutoConverter turns into 1*.
        /// </summary>
        public static readonly DependencyProperty ExpandedHeightProperty = DependencyProperty.Register("ExpandedHeight",
            typeof(GridLength), typeof(RowExpander), new UIPropertyMetadata(new GridLength()));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded",
         typeof(bool), typeof(RowExpander), new UIPropertyMetadata(false ,IsExpandedChanged));


        public static readonly DependencyProperty IsHaveSplitterProperty = DependencyProperty.Register("IsHaveSplitter",
         typeof(bool), typeof(RowExpander), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCheckBoxVisibleProperty = DependencyProperty.Register("IsCheckBoxVisible",
        typeof(bool), typeof(RowExpander), new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to checked, so the collapse check does nothing until the checkbox is unchecked.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxCheckedProperty = DependencyProperty.Register("IsCheckBoxChecked",
         typeof(bool), typeof(RowExpander), new UIPropertyMetadata(true, CheckBoxChanged));
        public RowExpander()
        {
            InitializeComponent();
            // Auto-collapse is on by default for every instance.
            IsAutoCollapse = true;
        }

        public GridLength ExpandedHeight
        {
            get { return (GridLength)GetValue(ExpandedHeightProperty); }
            set { SetValue(ExpandedHeightProperty, value); }
        }

        /// <summary>
        /// Расходит или сходится
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Чекбокс видимость (отображаться)
        /// </summary>
        public bool IsCheckBoxVisible
        { 
            get { return (bool)GetValue(IsCheckBoxVisibleProperty); }
            set { SetValue(IsCheckBoxVisibleProperty, value); }
        }

        /// <summary>
        /// Автосхождение по нажатия или по свомойсвам
        /// </summary>
        public bool IsAutoCollapse
        {
            // This is a plain property, not a dependency property, so it cannot be bound and
            // changing it runs no check; it only matters the next time IsExpanded or
            // IsCheckBoxChecked changes.
            get;
            set;
        }

        /// <summary>
        /// Стоит или не стоит в чекбоксе
        /// </summary>
        public bool IsCheckBoxChecked
        {
            get { return (bool)GetValue(IsCheckBoxCheckedProperty); }
            set { SetValue(IsCheckBoxCheckedProperty, value); }
        }

        /// <summary>
        /// Computed from IsCheckBoxChecked on each read; it is not a dependency property.
        /// </summary>
        public bool IsNotCheckBoxChecked
        {
            get
            {
                return !IsCheckBoxChecked;
            }
        }

        public bool IsHaveSplitter
        {
            get { return (bool)GetValue(IsHaveSplitterProperty); }
            set { SetValue(IsHaveSplitterProperty, value); }
        }

        /// <summary>
        /// Загловок
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Header1
        {
            get { return (string)GetValue(Header1Property); }
            set { SetValue(Header1Property, value); }
        }



        /// <summary>
        /// With the checkbox unchecked and IsAutoCollapse on, setting IsExpanded to true runs this
        /// through IsExpandedChanged, which sets it straight back to false. That second set fires
        /// the callback again, which finds IsExpanded already false. Setting an unchanged value
        /// raises no further callback, so the loop stops.
        /// </summary>
        void CheckBoxChanged()
        {
            if (!IsCheckBoxChecked)
            {
                if (IsAutoCollapse)
                {
                    IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Both static callbacks ignore the old and new values and read the current properties
        /// instead.
        /// </summary>
        static void IsExpandedChanged(DependencyObject d,
                                    DependencyPropertyChangedEventArgs e)
        {
            RowExpander r = (RowExpander)d;
            r.CheckBoxChanged();
        }

        static void CheckBoxChanged(DependencyObject d,
                                    DependencyPropertyChangedEventArgs e)
        {
            RowExpander r = (RowExpander)d;
            r.CheckBoxChanged();
        }
    }

    /// <summary>
    /// The content row's height: ExpandedHeight, with Auto (unset) as the space there is; a height
    /// the splitter sets goes back as it is.
    /// </summary>
    public class FillAutoConverter : IValueConverter
    {
        /// <summary>
        /// Auto becomes 1*, taking the remaining space, while a pixel or star height such as 150
        /// pixels is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            GridLength height = (GridLength)value;
            return height.IsAuto ? new GridLength(1, GridUnitType.Star) : height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Nothing is turned back into Auto, so a 1* value written back is stored in
            // ExpandedHeight as 1*.
            return value;
        }
    }
}
