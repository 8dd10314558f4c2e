// Stands in for DevExpress.Xpf.Grid (GridControl, GridColumn) and DevExpress.Xpf.Grid.LookUp (LookUpEdit),
// on WPF's DataGrid: columns name their field, know its type, and show it through their edit settings.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A read-only DataGrid. Without columns of its own it shows a column per property of its items.
    /// </summary>
    public class GridControl : DataGrid
    {
        public GridControl()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            SelectionMode = DataGridSelectionMode.Single;
            Columns.CollectionChanged += (_, e) =>
            {
                foreach (GridColumn column in e.OldItems ?? Array.Empty<GridColumn>())
                {
                    base.Columns.Remove(column);
                }
                foreach (GridColumn column in e.NewItems ?? Array.Empty<GridColumn>())
                {
                    base.Columns.Add(column);
                }
            };
        }

        public new ObservableCollection<GridColumn> Columns { get; } = [];

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ResolveColumns();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ResolveColumns();
        }

        private void ResolveColumns()
        {
            Type? type = (ItemsSource is ICollectionView view ? view.SourceCollection : ItemsSource)?.Cast<object>().FirstOrDefault()?.GetType();
            if (type is null)
            {
                return;
            }
            if (Columns.Count == 0)
            {
                foreach (var property in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
                {
                    Columns.Add(new GridColumn { FieldName = property.Name });
                }
            }
            foreach (GridColumn column in Columns)
            {
                column.FieldType ??= type.GetProperty(column.FieldName)?.PropertyType;
            }
        }
    }

    public class GridColumn : DataGridTextColumn
    {
        private string _fieldName = string.Empty;
        private TextEditSettings? _editSettings;

        public string FieldName
        {
            get => _fieldName;
            set { _fieldName = value; Header ??= value; Apply(); }
        }

        public Type? FieldType { get; set; }

        /// <summary>
        /// The mask becomes the display format, AllowNullInput lets empty text mean null.
        /// </summary>
        public TextEditSettings? EditSettings
        {
            get => _editSettings;
            set { _editSettings = value; Apply(); }
        }

        private void Apply()
        {
            Binding binding = new(FieldName);
            if (EditSettings is { } settings)
            {
                // The mask becomes a .NET format string whatever MaskType holds, because this stub
                // never reads MaskType. In DevExpress, MaskType decides how the mask is read (for
                // example numeric, date-time or regular expression), and only some mask types can
                // serve as a display format.
                if (settings.MaskUseAsDisplayFormat && !string.IsNullOrEmpty(settings.Mask))
                {
                    binding.StringFormat = "{0:" + settings.Mask + "}";
                }
                if (settings.AllowNullInput)
                {
                    binding.TargetNullValue = string.Empty;
                }
                ElementStyle = new Style(typeof(TextBlock)) { Setters = { new Setter(TextBlock.TextAlignmentProperty, (TextAlignment)settings.HorizontalContentAlignment) } };
            }
            Binding = binding;
        }
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    /// <summary>
    /// A lookup whose popup is a grid.
    /// </summary>
    public class LookUpEdit : LookUpEditBase
    {
        public LookUpEdit()
        {
            PopupElement = new GridControl { MaxHeight = 300 };
        }
    }
}
