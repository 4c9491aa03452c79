// Stand-in for Infragistics.Windows.DataPresenter's XamTreeGrid: called members only. The rows are held as DataRecords
// and shown in a plain WPF TreeView (the item templates come from the resources the XAML gives); one field layout a
// level, its fields being the public properties of that level's item type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Infragistics.Windows.DataPresenter.Events
{
  public class InitializeRecordEventArgs : EventArgs
  {
    public InitializeRecordEventArgs(DataRecord record) { Record= record; }

    public DataRecord Record { get; }
  }
}

namespace Infragistics.Windows.DataPresenter
{
  using Infragistics.Windows.DataPresenter.Events;

  public class FieldPosition
  {
    public FieldPosition(int column, int row, int columnSpan, int rowSpan)
    {
      Column= column;
      Row= row;
      ColumnSpan= columnSpan;
      RowSpan= rowSpan;
    }

    public int Column { get; }
    public int Row { get; }
    public int ColumnSpan { get; }
    public int RowSpan { get; }
  }

  public class Field
  {
    public Field(string name, FieldPosition position)
    {
      Name= name;
      ActualPosition= position;
    }

    public string Name { get; }

    public FieldPosition ActualPosition { get; set; }
  }

  public class FieldCollection : IEnumerable<Field>
  {
    private readonly List<Field> _fields= new List<Field>();

    internal void Add(Field field) => _fields.Add(field);

    public Field this[string name] => _fields.First(f => f.Name == name);

    public IEnumerator<Field> GetEnumerator() => _fields.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class FieldLayout
  {
    internal FieldLayout(Type itemType)
    {
      int column= 0;
      foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        Fields.Add(new Field(property.Name, new FieldPosition(column++, 0, 1, 1)));
    }

    public FieldCollection Fields { get; }= new FieldCollection();

    /// <summary>Fields moved onto the same column are spread out again in their column order.</summary>
    public void EnsureUniqueFieldPositions()
    {
      int column= 0;
      foreach (Field field in Fields.OrderBy(f => f.ActualPosition.Column).ToList())
        field.ActualPosition= new FieldPosition(column++, field.ActualPosition.Row, 1, 1);
    }
  }

  public class XamTreeGrid : DataPresenterBase
  {
    public static readonly DependencyProperty DataSourceProperty=
      DependencyProperty.Register(nameof(DataSource), typeof(IEnumerable), typeof(XamTreeGrid),
                                  new PropertyMetadata(null, (d, e) => ((XamTreeGrid)d).LoadRecords()));

    private readonly TreeView _tree= new TreeView();

    public XamTreeGrid()
    {
      _tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(DataSource)) { Source= this });
      _tree.SelectedItemChanged+= (s, e) => SelectedDataItem= ActiveDataItem= e.NewValue;
      AddVisualChild(_tree);
    }

    public event EventHandler<InitializeRecordEventArgs> InitializeRecord;

    public IEnumerable DataSource
    {
      get => (IEnumerable)GetValue(DataSourceProperty);
      set => SetValue(DataSourceProperty, value);
    }

    public List<FieldLayout> FieldLayouts { get; }= new List<FieldLayout>();

    public List<DataRecord> Records { get; }= new List<DataRecord>();

    public object ActiveDataItem { get; set; }

    public object SelectedDataItem { get; set; }

    public void BringDataItemIntoView(object dataItem, bool expandAncestors)
    {
      if (_tree.ItemContainerGenerator.ContainerFromItem(dataItem) is TreeViewItem item)
        item.BringIntoView();
    }

    private void LoadRecords()
    {
      Records.Clear();
      FieldLayouts.Clear();
      // One layout a level: the item type of the collection, then of the first collection property it holds.
      for (Type type= ItemType(DataSource?.GetType()); type != null && FieldLayouts.Count < 8; type= ChildItemType(type))
        FieldLayouts.Add(new FieldLayout(type));
      foreach (object item in DataSource ?? new object[0])
      {
        var record= new DataRecord(this, item);
        Records.Add(record);
        InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
      }
    }

    private static Type ItemType(Type collection) =>
      collection?.GetInterfaces().Append(collection)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments()[0];

    private static Type ChildItemType(Type itemType) =>
      itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
              .Where(p => p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
              .Select(p => ItemType(p.PropertyType)).FirstOrDefault(t => t != null);

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _tree;

    protected override Size MeasureOverride(Size constraint)
    {
      _tree.Measure(constraint);
      return _tree.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      _tree.Arrange(new Rect(arrangeBounds));
      return arrangeBounds;
    }
  }
}
