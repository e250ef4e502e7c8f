/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Grid with its row and
 * column definitions and the attached Row/Column/RowSpan settings. They are kept, not laid out.
 */
using System;
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        readonly ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions
        {
            get { return _rows; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return _columns; }
        }

        /// <summary>
        /// Silverlight's Grid also has SetRow, SetColumn, SetColumnSpan and the matching getters;
        /// this stub offers only SetRowSpan, so the other attached values must be set through
        /// SetValue.
        /// </summary>
        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }
}
