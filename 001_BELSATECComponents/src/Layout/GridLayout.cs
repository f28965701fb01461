using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace BELSATEC.Components.Layout
{
  /// <summary>
  /// Represents an enriched panel that supports 2D layout: grid, rows,
  /// or columns).
  /// </summary>
  public class GridLayout : Panel, GridLayoutParent
  {
    /// <summary>
    /// Defines the name of the LayoutRule property.
    /// </summary>
    public const string LayoutRulePropertyName = "LayoutRule";

    /// <summary>
    /// Defines the name of the HorizontalSpacing property.
    /// </summary>
    public const string HorizontalSpacingPropertyName = "HorizontalSpacing";

    /// <summary>
    /// Defines the name of the VerticalSpacing property.
    /// </summary>
    public const string VerticalSpacingPropertyName = "VerticalSpacing";

    /// <summary>
    /// Identifies the <see cref="LayoutRule"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty LayoutRuleProperty = DependencyProperty.Register(
        LayoutRulePropertyName,
        typeof(LayoutRule),
        typeof(GridLayout),
        new PropertyMetadata(LayoutRule.Grid));

    /// <summary>
    /// Identifies the <see cref="HorizontalSpacing"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty HorizontalSpacingProperty = DependencyProperty.Register(
      HorizontalSpacingPropertyName,
      typeof(double),
      typeof(GridLayout),
      new PropertyMetadata(3d));

    /// <summary>
    /// Identifies the <see cref="VerticalSpacing"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty VerticalSpacingProperty = DependencyProperty.Register(
        VerticalSpacingPropertyName,
        typeof(double),
        typeof(GridLayout),
        new PropertyMetadata(3.0));

    /// <summary>
    /// Represents an infinity size.
    /// </summary>
    private static readonly Size Infinity = new Size(double.PositiveInfinity, double.PositiveInfinity);

    /// <summary>
    /// Defines an epsilon for doubles comparison.
    /// </summary>
    private const double Epsilon = .000001;

    #region Internal Fields

    /// <summary>
    /// Holds the number of columns.
    /// </summary>
    private int _columnCount = 0;

    /// <summary>
    /// Holds the number of rows.
    /// </summary>
    private int _rowCount = 0;

    /// <summary>
    /// Holds the <code>Items</code> property value.
    /// </summary>
    private ObservableCollection<GridLayoutItem> _items = new ObservableCollection<GridLayoutItem>();

    /// <summary>
    /// Holds the grid lines container to use.
    /// </summary>
    private Canvas _gridLines;

    /// <summary>
    /// Holds the columns helper data.
    /// </summary>
    private RCData[] _columnData;

    /// <summary>
    /// Holds the rows helper data.
    /// </summary>
    private RCData[] _rowData;

    /// <summary>
    /// Holds a value indicating whether the user has set up spacing for
    /// grid columns.
    /// </summary>
    private bool _areColumnsSpacedByUser = false;

    /// <summary>
    /// Holds a value indicating whether the user has set up spacing for
    /// grid rows.
    /// </summary>
    private bool _areRowsSpacedByUser = false;

    /// <summary>
    /// Holds the set of elements that can be stretched on the x-axis.
    /// </summary>
    private RCData[] _stretchableColumns;

    /// <summary>
    /// Holds the set of elements that can be stretched on the y-axis.
    /// </summary>
    private RCData[] _stretchableRows;

    /// <summary>
    /// Holds a value indicating whether there are stared XWidth/XHeight
    /// set for content at the used LayoutRule (meaning that the x-axis
    /// available space will be filled).
    /// </summary>
    private bool _hasStaredColumns;

    /// <summary>
    /// Holds a value indicating whether there are stared XWidth/XHeight
    /// set for content at the used LayoutRule (meaning that the y-axis
    /// available space will be filled).
    /// </summary>
    private bool _hasStaredRows;

    /// <summary>
    /// Holds the grid contents made of populated items (Element != null).
    /// </summary>
    private GridLayoutItem[] _filledItems;

    /// <summary>
    /// Holds a value indicating that the grid parent structure has been
    /// calculated (set up) and is up to date.
    /// </summary>
    private bool _contentFrozen;

    /// <summary>
    /// Holds the <see cref="SizePoliciesDirty"/> property value.
    /// </summary>
    private bool _sizePoliciesDirty = true;

    /// <summary>
    /// Holds the current desired size.
    /// </summary>
    private Size _desiredSize = Size.Empty;

    /// <summary>
    /// Holds the used size (if <see cref="MeasureOverride"/> was called).
    /// </summary>
    private Size _usedSize = new Size();

    /// <summary>
    /// Holds the parent layout policy (width) if this instance is sized
    /// by an parent layout.
    /// </summary>
    private GridLayoutLength _layoutPolicyWidth = GridLayoutLength.Auto;

    /// <summary>
    /// Holds the parent layout policy (height) if this instance is sized
    /// by an parent layout.
    /// </summary>
    private GridLayoutLength _layoutPolicyHeight = GridLayoutLength.Auto;

    /// <summary>
    /// Holds the extent size of this instance in a parent layout.
    /// </summary>
    private Size _extentSize = new Size(0, 0);

    /// <summary>
    /// Holds the set of updated items.
    /// </summary>
    private HashSet<GridLayoutItem> _updatedItems = new HashSet<GridLayoutItem>();

    /// <summary>
    /// Holds the grid parent child providing grid-specific information to
    /// parents.
    /// </summary>
    private GridLayoutChild _gridLayoutChild;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GridLayout"/> class.
    /// </summary>
    public GridLayout()
    {
      Items.CollectionChanged += Items_CollectionChanged;
      Unloaded += GridLayout_Unloaded;
    }

    #endregion

    #region GridLayout UI Instantiation Callbacks

    /// <summary>
    /// Processes Unloaded event.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event data associated with the occurrence of
    /// the event.</param>
    private void GridLayout_Unloaded(object sender, RoutedEventArgs e)
    {
      // Detaches items from their children and tells the enclosing layout to drop this panel's
      // policy, which is then reported again at the next measure; the handler unsubscribes
      // itself, so a reload is not handled again.
      UnsetContent();
      if (_gridLayoutChild != null)
      {
        _gridLayoutChild.ClearElementPolicy();
        _gridLayoutChild = null;
      }

      _layoutPolicyWidth = _layoutPolicyHeight = GridLayoutLength.Auto;

      Unloaded -= GridLayout_Unloaded;
    }

    #endregion

    #region GridLayout Public API

    /// <summary>
    /// Invalidates the min size of a child.
    /// </summary>
    /// <param name="child">Child element.</param>
    public void InvalidateMinSize(UIElement child)
    {
      GridLayoutItem item = Items.FirstOrDefault((GridLayoutItem c) => c.Element == child);
      if (item != null)
      {
        // NaN forces MeasureMinSize to treat the min size as changed on the next measure.
        item.MinWidth = item.MinHeight = double.NaN;
        InvalidateMeasure();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the columns spacing is
    /// frozen (not allowed to be spaced at measurements).
    /// </summary>
    public bool AreColumnsFrozen
    {
      get
      {
        return _areColumnsSpacedByUser;
      }

      set
      {
        if (_areColumnsSpacedByUser != value)
        {
          _areColumnsSpacedByUser = value;
          if (_gridLayoutChild != null && _gridLayoutChild.Parent != null)
          {
            // Freezing is mirrored to the enclosing layout so both keep user-set lengths.
            _gridLayoutChild.Parent.AreColumnsFrozen = value;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the rows spacing is
    /// frozen (not allowed to be spaced at measurements).
    /// </summary>
    public bool AreRowsFrozen
    {
      get
      {
        return _areRowsSpacedByUser;
      }

      set
      {
        if (_areRowsSpacedByUser != value)
        {
          _areRowsSpacedByUser = value;
          if (_gridLayoutChild != null && _gridLayoutChild.Parent != null)
          {
            _gridLayoutChild.Parent.AreRowsFrozen = value;
          }
        }
      }
    }

    /// <summary>
    /// Registers the content <paramref name="child"/> parent size policy:
    /// the desired size on the x- and y-axis and the
    /// <paramref name="extentSize"/> if the <code>child</code> size needs
    /// to be expanded.
    /// </summary>
    /// <param name="child">A grid child</param>
    /// <param name="width">The desired size on the x-axis.</param>
    /// <param name="height">The desired size on the y-axis.</param>
    /// <param name="extentSize">The size by which the child size could be
    /// overzied (in case the available size of the parent is large
    /// enough.</param>
    public void RegisterElementSizePolicy(
      UIElement child,
      GridLayoutLength width,
      GridLayoutLength height,
      Size extentSize)
    {
      // The content structure is ensured before the item lookup so the child-to-item pairing is
      // current.
      if (!_contentFrozen)
      {
        SetUpContent();
      }

      if (_updatedItems.Count > 0)
      {
        SetUpUpdatedItems();
      }

      var item = Items.FirstOrDefault((GridLayoutItem c) => c.Element == child);
      if (item != null)
      {
        item.Width = width;
        item.Height = height;
        item.ExtentSize = extentSize;
        item.MinWidth = item.MinHeight = double.NaN;
        InvalidateMeasure();
        SizePoliciesDirty = true;
      }
    }

    /// <summary>
    /// Re-initializes the <code>child</code> policy of sizes: the
    /// <see cref="GridLayoutItem.Width"/>,
    /// <see cref="GridLayoutItem.Height"/>, and
    /// <see cref="GridLayoutItem.ExtentSize"/> are set to defaults.
    /// </summary>
    /// <param name="child">The parent content element.</param>
    public void ClearElementPolicy(UIElement child)
    {
      var item = Items.FirstOrDefault((GridLayoutItem c) => c.Element == child);
      if (item != null)
      {
        item.Width = item.Height = GridLayoutLength.Auto;
        item.MinWidth = item.MinHeight = double.NaN;
        item.ExtentSize = new Size(0, 0);
        SizePoliciesDirty = true;
      }
    }

    /// <summary>
    /// Signals the application the parent content is being deferred
    /// loaded.
    /// </summary>
    /// <param name="isDeferred">A value indicating whether the content is
    /// deferred loaded.</param>
    public void DeferredLoadingElement(bool isDeferred)
    {
      if (_gridLayoutChild == null)
      {
        _gridLayoutChild = GridLayoutChild.Create(this);
      }

      _gridLayoutChild.DeferredLoadingElement(isDeferred);
    }

    /// <summary>
    /// Notifies the application the deferred content has been loaded.
    /// </summary>
    public void OnDeferredElementLoaded()
    {
      if (_gridLayoutChild == null)
      {
        _gridLayoutChild = GridLayoutChild.Create(this);
      }

      _gridLayoutChild.OnDeferredElementLoaded();
    }

    /// <summary>
    /// Gets or sets a <see cref="LayoutRule"/> value indicating the
    /// grid layout.
    /// Represents the <see cref="LayoutRuleProperty"/> dependency
    /// property.
    /// </summary>
    public LayoutRule LayoutRule
    {
      get { return (LayoutRule)GetValue(LayoutRuleProperty); }
      set { SetValue(LayoutRuleProperty, value); }
    }

    /// <summary>
    /// Gets or sets a <see cref="double"/> value indicating the horizontal
    /// spacing.
    /// Represents the <see cref="HorizontalSpacingProperty"/> dependency
    /// property.
    /// </summary>
    public double HorizontalSpacing
    {
      get { return (double)GetValue(HorizontalSpacingProperty); }
      set { SetValue(HorizontalSpacingProperty, value); }
    }

    /// <summary>
    /// Gets or sets a <see cref="double"/> value indicating the vertical
    /// spacing.
    /// Represents the <see cref="VerticalSpacingProperty"/> dependency
    /// property.
    /// </summary>
    public double VerticalSpacing
    {
      get { return (double)GetValue(VerticalSpacingProperty); }
      set { SetValue(VerticalSpacingProperty, value); }
    }

    /// <summary>
    /// Gets the number of existing columns.
    /// </summary>
    public int ColumnCount
    {
      get
      {
        // Counts are computed lazily; zero for both means not yet computed, so an empty panel
        // recomputes on every read.
        if (_columnCount == 0 && _rowCount == 0)
        {
          UpdateColumnAndRowCount();
        }

        return _columnCount;
      }
    }

    /// <summary>
    /// Gets the number of existing rows.
    /// </summary>
    public int RowCount
    {
      get
      {
        if (_columnCount == 0 && _rowCount == 0)
        {
          UpdateColumnAndRowCount();
        }

        return _rowCount;
      }
    }

    /// <summary>
    /// Calculates the actual <see cref="ColumnCount"/> and
    /// <see cref="RowCount"/>.
    /// </summary>
    private void UpdateColumnAndRowCount()
    {
      // For row or column rules the items are rebuilt from the children on every call, which
      // discards any items set by hand; in a single row every element column is followed by an
      // empty x-spacer column.
      if (this.LayoutRule != Layout.LayoutRule.Grid)
      {
        Items.Clear();
        for (int i = 0; i < Children.Count; i++)
        {
          if (LayoutRule == Layout.LayoutRule.Vertical)
          {
            Items.Add(new GridLayoutItem() { Row = i });
          }
          else
          {
            Items.Add(new GridLayoutItem() { Column = i * 2 });
            Items.Add(
              new GridLayoutItem()
              {
                Column = i * 2 + 1,
                IsEmpty = true,
                IsXSpacer = true
              });
          }
        }
      }

      // The counts come from the furthest span end of any item, so gaps in the item positions
      // still count as tracks.
      _rowCount = _columnCount = 0;
      foreach (var item in Items)
      {
        _columnCount = System.Math.Max(_columnCount, item.Column + item.ColumnSpan);
        _rowCount = System.Math.Max(_rowCount, item.Row + item.RowSpan);
      }
    }

    /// <summary>
    /// Gets the collection of grid items.
    /// </summary>
    public ObservableCollection<GridLayoutItem> Items
    {
      get
      {
        return _items;
      }
    }

    /// <summary>
    /// Processes <see cref="ObservableCollection{T}.CollectionChanged"/>
    /// event.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event data associated with the occurrence of
    /// the event </param>
    private void Items_CollectionChanged(
        object sender,
        NotifyCollectionChangedEventArgs e)
    {
      // Any change to the items forces the counts and the content structure to be rebuilt at the
      // next measure.
      _columnCount = _rowCount = 0;
      _contentFrozen = false;
    }

    #endregion

    #region Grid Lines Management

    /// <summary>
    /// Gets or sets the actual grid lines container.
    /// </summary>
    internal void SetLineContainer(Canvas lines)
    {
      _gridLines = lines;
      // Lines are created now only if the track data already exists; otherwise SetUpContent
      // creates them.
      if (_gridLines != null && _contentFrozen)
      {
        SetUpGridLines();
      }
    }

    /// <summary>
    /// Sets up the actual grid lines: populates the grid lines container.
    /// </summary>
    private void SetUpGridLines()
    {
      _gridLines.Children.Clear();
      var lineTemplate = _gridLines.Resources["LineTemplate"] as DataTemplate;
      // One line per inner boundary: columns minus one vertical lines, then rows minus one
      // horizontal lines, in the order ArrangeGridLines reads them.
      for (int j = 0; j < _columnData.Length - 1; j++)
      {
        _gridLines.Children.Add(lineTemplate.LoadContent() as Line);
      }

      for (int j = 0; j < _rowData.Length - 1; j++)
      {
        _gridLines.Children.Add(lineTemplate.LoadContent() as Line);
      }
    }

    /// <summary>
    /// Arranges the grid lines container.
    /// </summary>
    /// <param name="width">The used width.</param>
    /// <param name="height">The used height.</param>
    private void ArrangeGridLines(double width, double height)
    {
      var enumerator = _gridLines.Children.OfType<Line>().AsEnumerable().GetEnumerator();
      bool hasMoreToGo = enumerator.MoveNext();
      double x = 0;
      for (int j = 0; hasMoreToGo && j < _columnData.Length - 1; j++)
      {
        // x is the position of each vertical line, the running total of column lengths; y below
        // does the same for rows.
        x += System.Math.Max(0, _columnData[j].ActualLength);
        enumerator.Current.X1 = x;
        enumerator.Current.X2 = x;
        enumerator.Current.Y1 = 0;
        enumerator.Current.Y2 = height;
        hasMoreToGo = enumerator.MoveNext();
      }

      double y = 0;
      for (int j = 0; hasMoreToGo && j < _rowData.Length - 1; j++)
      {
        y += System.Math.Max(0, _rowData[j].ActualLength);
        enumerator.Current.X1 = 0;
        enumerator.Current.X2 = width;
        enumerator.Current.Y1 = y;
        enumerator.Current.Y2 = y;
        hasMoreToGo = enumerator.MoveNext();
      }
    }

    #endregion

    #region Helper Layout Data

    /// <summary>
    /// This class is a grid column/row helper.
    /// </summary>
    private class RCData
    {
      /// <summary>
      /// Holds the desired length of the column/row.
      /// </summary>
      public GridLayoutLength DesiredLength;

      /// <summary>
      /// Holds the extent of the column/row.
      /// </summary>
      public double DesiredExtentLength = 0;

      /// <summary>
      /// Holds the actual length of the column/row.
      /// </summary>
      public double ActualLength = 0;

      /// <summary>
      /// Holds the weight of the column/row.
      /// </summary>
      public double Weight = 1;

      /// <summary>
      /// Holds the start spacing of the column/row.
      /// </summary>
      public double StartSpacing = 0;

      /// <summary>
      /// Holds the end spacing of the column/row.
      /// </summary>
      public double EndSpacing = 0;

      /// <summary>
      /// Holds a shelf for the original desired length.
      /// </summary>
      public double BackedDesiredLength = double.NaN;

      /// <summary>
      /// Holds the column/row items.
      /// </summary>
      private HashSet<GridLayoutItem> _items;

      /// <summary>
      /// Gets the set of column/row items.
      /// </summary>
      public HashSet<GridLayoutItem> Items
      {
        get
        {
          if (_items == null)
          {
            _items = new HashSet<GridLayoutItem>();
          }

          return _items;
        }
      }
    }

    /// <summary>
    /// Gets the set of columns.
    /// </summary>
    private RCData[] Columns
    {
      get
      {
        return _columnData;
      }
    }

    /// <summary>
    /// Gets the set of rows.
    /// </summary>
    private RCData[] Rows
    {
      get
      {
        return _rowData;
      }
    }

    #endregion

    #region Layout Calculation

    /// <summary>
    /// Sets up grid content.
    /// </summary>
    private void SetUpContent()
    {
      _columnData = new RCData[ColumnCount];
      for (int i = 0; i < ColumnCount; i++)
      {
        _columnData[i] = new RCData();
      }

      _rowData = new RCData[RowCount];
      for (int i = 0; i < RowCount; i++)
      {
        _rowData[i] = new RCData();
      }

      // Non-empty items are paired with children in order; once children run out, the remaining
      // items keep no element and are not laid out.
      var mapper = Children.GetEnumerator();
      bool hasMoreChildren = mapper.MoveNext();
      foreach (var item in Items)
      {
        item.GridLayout = this;
        if (!item.IsEmpty)
        {
          if (hasMoreChildren)
          {
            item.Element = mapper.Current;
            hasMoreChildren = mapper.MoveNext();
          }
        }
      }

      _filledItems = Items.Where(c => !c.IsEmpty && c.Element != null).ToArray();

      if (_gridLines != null)
      {
        SetUpGridLines();
      }

      // The new tracks hold no data until SetUpRCData fills them.
      SizePoliciesDirty = true;
      _contentFrozen = true;
      _updatedItems.Clear();
    }

    /// <summary>
    /// Unsets the grid content: detaches the grid from users' content.
    /// </summary>
    private void UnsetContent()
    {
      _columnData = null;
      _rowData = null;
      _filledItems = null;
      foreach (var item in Items)
      {
        item.GridLayout = null;
        item.Element = null;
      }

      // The next measure or policy registration sets the content up again.
      _contentFrozen = false;
    }

    /// <summary>
    /// Sets up the updated items: update the item-child correspondence.
    /// </summary>
    private void SetUpUpdatedItems()
    {
      foreach (var u in _updatedItems)
      {
        // An updated item takes the child whose index equals the number of filled items placed
        // before it.
        int count = Items.Take(Items.IndexOf(u)).Count((GridLayoutItem e) => !e.IsEmpty && e.Element != null);
        if (count < Children.Count)
        {
          u.Element = Children.ElementAt(count);
        }
      }

      _updatedItems.Clear();
      _filledItems = Items.Where(c => !c.IsEmpty && c.Element != null).ToArray();
    }

    /// <summary>
    /// Invokes when the content of an item has been updated.
    /// </summary>
    /// <param name="item">Updated grid item.</param>
    /// <param name="isEmpty">Indicates that the grid item is empty.</param>
    internal void CellContentUpdated(GridLayoutItem item, bool isEmpty)
    {
      if (isEmpty)
      {
        item.Element = null;
        item.Width = item.Height = GridLayoutLength.Auto;
        item.MinWidth = item.MinHeight = double.NaN;
        _filledItems = Items.Where(c => !c.IsEmpty && c.Element != null).ToArray();
      }
      else
      {
        _updatedItems.Add(item);
        // The filled set is cleared until SetUpUpdatedItems pairs the item with a child at the
        // next measure or policy registration.
        _filledItems = null;
      }

      _stretchableColumns = null;
      _stretchableRows = null;
      SizePoliciesDirty = true;
    }

    /// <summary>
    /// Dispatches the space should be moved from a range of column/row to
    /// another one.
    /// </summary>
    /// <param name="data">Column/row collection.</param>
    /// <param name="space">The amount of space moved.</param>
    /// <param name="shrunkIndex">The column/row index which will shrink.</param>
    /// <param name="shrunkIndexProgression">The index progression.</param>
    /// <param name="shrunkIndexLimit">The column/row index limit.</param>
    /// <param name="grownIndex">The column/row index which will grow.</param>
    /// <param name="grownIndexProgression">The index progression.</param>
    /// <param name="grownIndexLimit">The column/row index limit.</param>
    /// <returns><code>true</code> if the column/row shrank-grew.</returns>
    private static bool DispatchMovedSpace(
      RCData[] data,
      double space,
      int shrunkIndex,
      int shrunkIndexProgression,
      int shrunkIndexLimit,
      int grownIndex,
      int grownIndexProgression,
      int grownIndexLimit)
    {
      // Space is taken from tracks beyond the moved divider, nearest first, and only down to each
      // track's desired (or backed-up original desired) length; all taken space goes to the single
      // track on the other side of the item.
      bool hasMoved = false;
      while (space != 0)
      {
        double extraSpace = 0;
        for (; shrunkIndex != shrunkIndexLimit; shrunkIndex += shrunkIndexProgression)
        {
          // Shrinkable room is ActualLength minus the minimum length; a track with no room yields
          // zero or less and the scan moves to the next track.
          extraSpace = System.Math.Min(space, data[shrunkIndex].ActualLength - (!double.IsNaN(data[shrunkIndex].BackedDesiredLength) ?
            data[shrunkIndex].BackedDesiredLength :
            data[shrunkIndex].DesiredLength.Value));
          if (extraSpace > 0)
          {
            break;
          }
        }

        // Stops when no track can give more space or there is no track to grow, so any remaining
        // space is dropped and the divider moves less than asked.
        if (shrunkIndex == shrunkIndexLimit || grownIndex == grownIndexLimit)
        {
          break;
        }

        data[shrunkIndex].ActualLength -= extraSpace;
        data[grownIndex].ActualLength += extraSpace;

        hasMoved = true;
        space -= extraSpace;
        // The track just used is exhausted or has given all that was asked, so the next pass
        // starts from the following one.
        shrunkIndex += shrunkIndexProgression;
      }

      return hasMoved;
    }

    /// <summary>
    /// Moves the specified child element within the grid.
    /// </summary>
    /// <param name="element">The child element to move.</param>
    /// <param name="point">The amount of points to move by.</param>
    internal void MoveChild(UIElement element, Point point)
    {
      GridLayoutItem item = Items.FirstOrDefault((GridLayoutItem e) => e.Element == element);
      if (item != null)
      {
        bool hasMoved = false;
        if (point.X != 0)
        {
          // Moving left shrinks the columns before the item and grows the column just after it;
          // moving right does the opposite.
          int shrunkIndex, shrunkIndexProgression, shrunkIndexLimit, grownIndex, grownIndexProgression, grownIndexLimit;
          if (point.X < 0)
          {
            shrunkIndex = item.Column - 1;
            shrunkIndexProgression = -1;
            shrunkIndexLimit = -1;
            grownIndex = item.Column + item.ColumnSpan;
            grownIndexProgression = 1;
            // The limit is one past the last index in the direction of progression, so -1 or the
            // array length.
            grownIndexLimit = _columnData.Length;
          }
          else
          {
            shrunkIndex = item.Column + item.ColumnSpan;
            shrunkIndexProgression = 1;
            shrunkIndexLimit = _columnData.Length;
            grownIndex = item.Column - 1;
            grownIndexProgression = -1;
            grownIndexLimit = -1;
          }

          hasMoved = DispatchMovedSpace(
            _columnData,
            System.Math.Abs(point.X),
            shrunkIndex,
            shrunkIndexProgression,
            shrunkIndexLimit,
            grownIndex,
            grownIndexProgression,
            grownIndexLimit);
          // Once the user has moved a divider the column lengths are kept across measurements
          // instead of being reset.
          AreColumnsFrozen |= hasMoved;
        }

        if (point.Y != 0)
        {
          int shrunkIndex, shrunkIndexProgression, shrunkIndexLimit, grownIndex, grownIndexProgression, grownIndexLimit;
          if (point.Y < 0)
          {
            shrunkIndex = item.Row - 1;
            shrunkIndexProgression = -1;
            shrunkIndexLimit = -1;
            grownIndex = item.Row + item.RowSpan;
            grownIndexProgression = 1;
            grownIndexLimit = _rowData.Length;
          }
          else
          {
            shrunkIndex = item.Row + item.RowSpan;
            shrunkIndexProgression = 1;
            shrunkIndexLimit = _rowData.Length;
            grownIndex = item.Row - 1;
            grownIndexProgression = -1;
            grownIndexLimit = -1;
          }

          bool ok = DispatchMovedSpace(
            _rowData,
            System.Math.Abs(point.Y),
            shrunkIndex,
            shrunkIndexProgression,
            shrunkIndexLimit,
            grownIndex,
            grownIndexProgression,
            grownIndexLimit);
          // The vertical result is kept separately so AreRowsFrozen only reflects a move on the
          // y-axis.
          hasMoved |= ok;
          AreRowsFrozen |= ok;
        }

        if (hasMoved)
        {
          InvalidateMeasure();
        }
      }
    }

    /// <summary>
    /// Calculates the parent desired size.
    /// </summary>
    private void SetUpRCData()
    {
      foreach (var col in _columnData)
      {
        col.Items.Clear();
        if (!AreColumnsFrozen)
        {
          col.ActualLength = 0;
        }

        col.DesiredLength = new GridLayoutLength(0);
        col.DesiredExtentLength = 0;
      }

      foreach (var row in _rowData)
      {
        row.Items.Clear();
        if (!AreRowsFrozen)
        {
          row.ActualLength = 0;
        }

        row.DesiredLength = new GridLayoutLength(0);
        row.DesiredExtentLength = 0;
      }

      foreach (var item in _filledItems)
      {
        for (int j = 0; j < item.ColumnSpan; j++)
        {
          _columnData[item.Column + j].Items.Add(item);
        }

        for (int j = 0; j < item.RowSpan; j++)
        {
          _rowData[item.Row + j].Items.Add(item);
        }
      }

      // Stretchable columns are, in order of preference: columns holding a starred-width item,
      // columns covered by x-spacers, then columns holding a container-width item.
      var starredCols = _columnData.Where(c => c.Items.Any(i => i.Width.IsStar));
      _hasStaredColumns = starredCols.Any();
      if (!starredCols.Any())
      {
        starredCols = Items
          .Where(item => item.IsXSpacer)
          .SelectMany(
            item => Enumerable.Take(Enumerable.Skip(_columnData, item.Column), item.ColumnSpan),
            (item, c) => c);
        if (!starredCols.Any())
        {
          starredCols = _columnData.Where(c => c.Items.Any(i => i.Width.IsContainer));
        }
      }

      _stretchableColumns = starredCols.ToArray();
      foreach (var c in _stretchableColumns)
      {
        c.DesiredLength = new GridLayoutLength(0, GridLayoutUnitType.Star);
      }

      // For a starred-height item, only its rows without auto-height items stretch; if all its
      // rows hold one, all of them stretch.
      var starredRows = _filledItems
        .Where(item => item.Height.IsStar)
        .Select(item => new { item, rs = Enumerable.Take(Enumerable.Skip(_rowData, item.Row), item.RowSpan) })
        .Select(a => new { a, srs = a.rs.Where(r => !r.Items.Any(i => i.Height.IsAuto)) })
        .Select(a => a.srs.Any() ? a.srs : a.a.rs)
        .SelectMany(r => r).Distinct();
      // _hasStaredRows selects proportional dispatch by weight; spacer or container stretching
      // spreads equally instead.
      _hasStaredRows = starredRows.Any();
      if (!starredRows.Any())
      {
        starredRows = Items
          .Where(item => item.IsYSpacer)
          .SelectMany(
            item => Enumerable.Take(Enumerable.Skip(_rowData, item.Row), item.RowSpan), 
            (item, r) => r);
        if (!starredRows.Any())
        {
          starredRows = _filledItems
            .Where(item => item.Height.IsContainer)
            .Select(item => new { item, rs = Enumerable.Take(Enumerable.Skip(_rowData, item.Row), item.RowSpan) })
            .Select(a => new { a, srs = a.rs.Where(r => !r.Items.Any(i => i.Height.IsAuto)) })
            .Select(a => a.srs.Any() ? a.srs : a.a.rs)
            .SelectMany(r => r).Distinct();
        }
      }

      _stretchableRows = starredRows.ToArray();
      foreach (var r in _stretchableRows)
      {
        r.DesiredLength = new GridLayoutLength(0, GridLayoutUnitType.Star);
      }

      // Cleared only here, so any policy change made later triggers another rebuild.
      SizePoliciesDirty = false;
    }
    
    /// <summary>
    /// Gets or sets a value indicating the column or row data should be
    /// re-calculated at the next layout measurement cycle.
    /// </summary>
    private bool SizePoliciesDirty
    {
      get
      {
        return _sizePoliciesDirty;
      }

      set
      {
        _sizePoliciesDirty = value;
      }
    }

    /// <summary>
    /// Dispatches the provided amount of unused/extra space.
    /// </summary>
    /// <param name="extraSpace">A positive value indicating the extra space
    /// shold be added to the provided <paramref name="elements"/>.</param>
    /// <param name="elements">A set of column/row.</param>
    /// <param name="doProportionalDispatch">Indicates that the space should
    /// be proportionally dispatched between provided elements.</param>
    /// <param name="useActualLengths"><code>true</code> if the
    /// <see cref="RCData.ActualLength"/> should be used, and
    /// <code>false</code> to use <see cref="RCData.Weight"/> values.</param>
    /// <returns>The unused <paramref name="extraSpace"/>.</returns>
    private static double DispatchExtraSpace(double extraSpace, RCData[] elements, bool doProportionalDispatch, bool useActualLengths)
    {
      if (useActualLengths)
      {
        if (extraSpace < 0 && !doProportionalDispatch)
        {
          double consumedSpace = extraSpace;
          // Negative space without proportional dispatch: each pass removes space from every track
          // that still exceeds its desired length, in proportion to its actual length, and never
          // below its desired length; tracks at their minimum drop out of the next pass.
          while (consumedSpace < -Epsilon && elements.Length > 0)
          {
            elements = elements.Where(e => e.ActualLength - e.DesiredLength.Value > 0).ToArray();
            // Example: consumedSpace -30 over two tracks of 100 and 200 gives a factor of -0.1,
            // i.e. -10 and -20, unless a track has less room above its desired length.
            var proportionalSpace = consumedSpace / elements.Sum(e => e.ActualLength);
            for (int i = 0; i < elements.Length; i++)
            {
              var adjustedSpace = System.Math.Max(
                -(elements[i].ActualLength - elements[i].DesiredLength.Value),
                elements[i].ActualLength * proportionalSpace);
              elements[i].ActualLength += adjustedSpace;
              consumedSpace -= adjustedSpace;
            }
          }

          // The returned value is the part of the requested shrink that was actually applied; any
          // space that could not be taken stays out of the result.
          extraSpace -= consumedSpace;
        }
        else
        {
          // Other positive or proportional cases grow or shrink frozen tracks in proportion to
          // their actual lengths.
          ApplyProportionalDistribution(elements, extraSpace, (RCData e) => e.ActualLength);
        }
      }
      else
      {
        if (doProportionalDispatch)
        {
          ApplyProportionalDistribution(elements, extraSpace, (RCData e) => e.Weight);
        }
        else if (extraSpace < 0)
        {
          // The shrink is clamped to the room all tracks have above their desired lengths;
          // example: tracks 120/80 with desired 100/60 can give at most 40.
          double total = elements.Sum(e => e.ActualLength);
          extraSpace = -System.Math.Min(-extraSpace, total - elements.Sum(e => e.DesiredLength.Value));
          if (extraSpace != 0)
          {
            // Tracks with larger desired lengths are handled first; when a track cannot give its
            // average share, the remainder is spread over the tracks not yet visited.
            elements = elements.OrderByDescending(e => e.DesiredLength.Value).ToArray();
            var remained = -extraSpace;
            var avgAdjustement = remained / elements.Length;
            for (int i = 0; i < elements.Length; i++)
            {
              var extra = System.Math.Min(elements[i].ActualLength - elements[i].DesiredLength.Value, avgAdjustement);
              elements[i].ActualLength -= extra;
              remained -= extra;
              if (extra < avgAdjustement)
              {
                // Example: shrinking 30 over three tracks gives 10 each; if the first can give
                // only 4, the other two then give 13 each.
                avgAdjustement = remained / (elements.Length - i - 1.0);
              }
            }
          }
        }
        else
        {
          // Extra space is spread equally over non-frozen tracks, smallest tracks first.
          ApplyEquallyDistribution(elements, extraSpace, (RCData e) => e.ActualLength, (RCData e, double v) => e.ActualLength = v);
        }
      }

      return extraSpace;
    }

    /// <summary>
    /// Dispatches the <paramref name="extraSpace"/> using the
    /// <paramref name="getWeight"/> func.
    /// </summary>
    /// <param name="items">A set of column/row.</param>
    /// <param name="extraSpace">A positive value indicating the extra space
    /// shold be added to the provided <paramref name="items"/>.</param>
    /// <param name="getWeight">The <code>getter</code> func for the weight.</param>
    private static void ApplyProportionalDistribution(RCData[] items, double extraSpace, Func<RCData, double> getWeight)
    {
      // Distributes proportionally to the given weight; example: 60 extra over weights 1 and 2
      // adds 20 and 40. A zero weight total yields a division by zero.
      var proportionalAdjustment = extraSpace / items.Sum(e => getWeight(e));
      for (int i = 0; i < items.Length; i++)
      {
        items[i].ActualLength += getWeight(items[i]) * proportionalAdjustment;
      }
    }

    /// <summary>
    /// Equally dispatches the <paramref name="extraSpace"/> using the
    /// <paramref name="getValue"/> and <paramref name="setValue"/> funcs.
    /// </summary>
    /// <param name="items">A set of column/row items.</param>
    /// <param name="extraSpace">The extra space amount.</param>
    /// <param name="getValue">The <code>getter</code> func for the value
    /// to distribute.</param>
    /// <param name="setValue">The <code>setter</code> func for the value
    /// to distribute.</param>
    private static void ApplyEquallyDistribution(RCData[] items, double extraSpace, Func<RCData, double> getValue, Action<RCData, double> setValue)
    {
      // Raises the smallest values to a common level: tracks already above the resulting average
      // are excluded and the average is recomputed until every remaining track is below it.
      double total = items.Sum(e => getValue(e)) + extraSpace;
      // Example: values 10, 50 with 20 extra give average 40; 50 is excluded, so the 10 becomes 30
      // and the 50 is kept.
      var avg = total / items.Length;
      var smallerElements = items.Where(e => getValue(e) < avg).ToArray();
      while (smallerElements.Length < items.Length)
      {
        items = smallerElements;
        total = items.Sum(e => getValue(e)) + extraSpace;
        avg = total / items.Length;
        smallerElements = items.Where(e => getValue(e) < avg).ToArray();
      }

      // Only the remaining smaller tracks are set; the larger values are left unchanged.
      foreach (var item in items)
      {
        setValue(item, avg);
      }
    }

    /// <summary>
    /// Dispatches the desired size amongst columns and rows.
    /// </summary>
    private void DispatchDesiredSize()
    {
      // Tracks that hold items start at the spacing length; empty tracks keep zero from
      // SetUpRCData so they take no room.
      foreach (var col in _columnData.Where(e => e.Items.Count > 0))
      {
        // Frozen tracks keep the user-set ActualLength; only their desired lengths are recomputed.
        if (!AreColumnsFrozen)
        {
          col.ActualLength = HorizontalSpacing;
        }

        col.DesiredLength = new GridLayoutLength(HorizontalSpacing, col.DesiredLength.GridLayoutUnitType);
        col.DesiredExtentLength = 0;
        col.Weight = 1;
        col.BackedDesiredLength = double.NaN;
        col.StartSpacing = 0;
        col.EndSpacing = 0;
      }

      foreach (var row in _rowData.Where(e => e.Items.Count > 0))
      {
        if (!AreRowsFrozen)
        {
          row.ActualLength = VerticalSpacing;
        }

        row.DesiredLength = new GridLayoutLength(VerticalSpacing, row.DesiredLength.GridLayoutUnitType);
        row.DesiredExtentLength = 0;
        row.Weight = 1;
        row.BackedDesiredLength = double.NaN;
        row.StartSpacing = 0;
        row.EndSpacing = 0;
      }

      #region Dispatch horizontal spacing amongst columns

      if (HorizontalSpacing > 0)
      {
        // Each gap is split in two halves: one as EndSpacing of the track where an item ends, one
        // as StartSpacing of the next track where an item starts.
        var spacing = HorizontalSpacing / 2;
        for (int i = 0; i < _columnData.Length - 1; i++)
        {
          // Only a track where some item ends gets an end half, and only once.
          if (_columnData[i].EndSpacing == 0 && _columnData[i].Items.Any(e => e.Column + e.ColumnSpan == i + 1))
          {
            double extendedSpacing = 0;
            for (int j = i + 1; j < _columnData.Length; j++)
            {
              extendedSpacing += _columnData[j].StartSpacing;
              if (extendedSpacing >= HorizontalSpacing)
              {
                break;
              }

              if (_columnData[j].Items.Any(e => e.Column == j))
              {
                if(_columnData[i].EndSpacing == 0)
                {
                  _columnData[i].EndSpacing = spacing;
                  _columnData[i].DesiredLength = new GridLayoutLength(_columnData[i].DesiredLength.Value + spacing, _columnData[i].DesiredLength.GridLayoutUnitType);
                }

                // A following track that already has a start half is not given a second one.
                if (_columnData[j].StartSpacing != 0)
                {
                  break;
                }

                _columnData[j].StartSpacing = spacing;
                _columnData[j].DesiredLength = new GridLayoutLength(_columnData[j].DesiredLength.Value + spacing, _columnData[j].DesiredLength.GridLayoutUnitType);
                break;
              }

              extendedSpacing += _columnData[j].DesiredLength.Value - _columnData[j].StartSpacing - _columnData[j].EndSpacing;
            }
          }
        }
      }

      #endregion Dispatch horizontal spacing amongst columns

      #region Dispatch width amongst columns

      // Items are handled from narrowest span to widest so single-track minimums are in place
      // before spanning items share out what remains.
      foreach (var item in _filledItems.OrderBy(e => e.ColumnSpan))
      {
        var cols = Columns.Skip(item.Column).Take(item.ColumnSpan).ToArray();        
        // Weights grow equally until they total the item's width (or its min width for a container
        // width); these weights later drive proportional star dispatch.
        var remainedSpace = (item.Width.IsContainer ? item.MinWidth : item.Width.Value) - cols.Sum(e => e.Weight);
        if (remainedSpace > 0)
        {
          ApplyEquallyDistribution(cols, remainedSpace, (RCData e) => e.Weight, (RCData e, double v) => e.Weight = v);
        }

        // subtract spacing
        cols.First().DesiredLength = new GridLayoutLength(cols.First().DesiredLength.Value - cols.First().StartSpacing, cols.First().DesiredLength.GridLayoutUnitType);
        cols.Last().DesiredLength = new GridLayoutLength(cols.Last().DesiredLength.Value - cols.Last().EndSpacing, cols.Last().DesiredLength.GridLayoutUnitType);

        // apply min size distribution
        var contentLength = cols.Sum(e => e.DesiredLength.Value);
        var contentMissingLength = item.MinWidth - contentLength;
        if (contentMissingLength > 0)
        {
          // Missing min length goes to starred tracks when the item spans any; otherwise it is
          // shared by all spanned tracks.
          var stars = cols.Where(e => e.DesiredLength.IsStar);
          var applyArray = stars.Any() ? stars.ToArray() : cols;
          ApplyEquallyDistribution(applyArray, contentMissingLength, (RCData e) => e.DesiredLength.Value, (RCData e, double v) => e.DesiredLength = new GridLayoutLength(v, e.DesiredLength.GridLayoutUnitType));
        }

        // add spacing
        cols.First().DesiredLength = new GridLayoutLength(cols.First().DesiredLength.Value + cols.First().StartSpacing, cols.First().DesiredLength.GridLayoutUnitType);
        cols.Last().DesiredLength = new GridLayoutLength(cols.Last().DesiredLength.Value + cols.Last().EndSpacing, cols.Last().DesiredLength.GridLayoutUnitType);
      }

      #endregion Dispatch width amongst columns

      #region Dispatch spacing amongst columns

      // A second pass computes the extent the same way, comparing min size plus extent size
      // against desired plus extent lengths, so extents only cover what desired lengths do not.
      foreach (var item in _filledItems.OrderBy(e => e.ColumnSpan))
      {
        var cols = Columns.Skip(item.Column).Take(item.ColumnSpan).ToArray();
        
        // subtract spacing
        cols.First().DesiredLength = new GridLayoutLength(cols.First().DesiredLength.Value - cols.First().StartSpacing, cols.First().DesiredLength.GridLayoutUnitType);
        cols.Last().DesiredLength = new GridLayoutLength(cols.Last().DesiredLength.Value - cols.Last().EndSpacing, cols.Last().DesiredLength.GridLayoutUnitType);

        // apply min size distribution
        var contentLength = cols.Sum(e => e.DesiredLength.Value + e.DesiredExtentLength);
        var contentMissingLength = item.MinWidth + item.ExtentSize.Width - contentLength;
        if (contentMissingLength > 0)
        {
          ApplyEquallyDistribution(cols, contentMissingLength, (RCData e) => e.DesiredExtentLength, (RCData e, double v) => e.DesiredExtentLength = v);
        }

        // add spacing
        cols.First().DesiredLength = new GridLayoutLength(cols.First().DesiredLength.Value + cols.First().StartSpacing, cols.First().DesiredLength.GridLayoutUnitType);
        cols.Last().DesiredLength = new GridLayoutLength(cols.Last().DesiredLength.Value + cols.Last().EndSpacing, cols.Last().DesiredLength.GridLayoutUnitType);
      }

      #endregion Dispatch spacing amongst columns

      #region Compress columns (if AreColumnsFrozen)

      // Tracks shorter than desired are grown to it and the growth is totalled; longer non-star
      // tracks record their original desired length in BackedDesiredLength and take the actual
      // length as desired, so divider moves cannot shrink them below the original.
      double total = 0;
      foreach (var col in _columnData.Where(e => e.Items.Count > 0))
      {
        if (col.ActualLength < col.DesiredLength.Value)
        {
          total += col.DesiredLength.Value - col.ActualLength;
          col.ActualLength = col.DesiredLength.Value;
        }
        else if (!col.DesiredLength.IsStar && col.ActualLength > col.DesiredLength.Value)
        {
          col.BackedDesiredLength = col.DesiredLength.Value;
          col.DesiredLength = new GridLayoutLength(col.ActualLength);
        }
      }

      // With frozen columns the growth is taken back from stretchable columns so the user-set
      // total width stays about the same.
      if (total > 0 && AreColumnsFrozen && _stretchableColumns.Length > 0)
      {
        DispatchExtraSpace(-total, _stretchableColumns, true, true);
      }

      #endregion Compress columns (if AreColumnsFrozen)

      #region Dispatch vertical spacing amongst rows

      if (VerticalSpacing > 0)
      {
        var spacing = VerticalSpacing / 2;
        for (int i = 0; i < _rowData.Length - 1; i++)
        {
          if (_rowData[i].EndSpacing == 0 && _rowData[i].Items.Any(e => e.Row + e.RowSpan == i + 1))
          {
            double extendedSpacing = 0;
            for (int j = i + 1; j < _rowData.Length; j++)
            {
              extendedSpacing += _rowData[j].StartSpacing;
              if (extendedSpacing >= VerticalSpacing)
              {
                break;
              }

              if (_rowData[j].Items.Any(e => e.Row == j))
              {
                if(_rowData[i].EndSpacing == 0)
                {
                  _rowData[i].EndSpacing = spacing;
                  _rowData[i].DesiredLength = new GridLayoutLength(_rowData[i].DesiredLength.Value + spacing, _rowData[i].DesiredLength.GridLayoutUnitType);
                }

                if (_rowData[j].StartSpacing != 0)
                {
                  break;
                }

                _rowData[j].StartSpacing = spacing;
                _rowData[j].DesiredLength = new GridLayoutLength(_rowData[j].DesiredLength.Value + spacing, _rowData[j].DesiredLength.GridLayoutUnitType);
                break;
              }

              extendedSpacing += _rowData[j].DesiredLength.Value - _rowData[j].StartSpacing - _rowData[j].EndSpacing;
            }
          }
        }
      }

      #endregion Dispatch vertical spacing amongst rows

      #region Dispatch height amongst rows

      // Rows follow the same steps as columns, except that the weight target always uses
      // Height.Value, even for a container height.
      foreach (var item in _filledItems.OrderBy(e => e.RowSpan))
      {
        var rows = Rows.Skip(item.Row).Take(item.RowSpan).ToArray();
        var remainedSpace = item.Height.Value - rows.Sum(e => e.Weight);
        if (remainedSpace > 0)
        {
          ApplyEquallyDistribution(rows, remainedSpace, (RCData e) => e.Weight, (RCData e, double v) => e.Weight = v);
        }

        // subtract spacing
        rows.First().DesiredLength = new GridLayoutLength(rows.First().DesiredLength.Value - rows.First().StartSpacing, rows.First().DesiredLength.GridLayoutUnitType);
        rows.Last().DesiredLength = new GridLayoutLength(rows.Last().DesiredLength.Value - rows.Last().EndSpacing, rows.Last().DesiredLength.GridLayoutUnitType);

        // apply min size distribution
        var contentLength = rows.Sum(e => e.DesiredLength.Value);
        var contentMissingLength = item.MinHeight - contentLength;
        if (contentMissingLength > 0)
        {
          var stars = rows.Where(e => e.DesiredLength.IsStar);
          var applyArray = stars.Any() ? stars.ToArray() : rows;
          ApplyEquallyDistribution(applyArray, contentMissingLength, (RCData e) => e.DesiredLength.Value, (RCData e, double v) => e.DesiredLength = new GridLayoutLength(v, e.DesiredLength.GridLayoutUnitType));
        }

        // add spacing
        rows.First().DesiredLength = new GridLayoutLength(rows.First().DesiredLength.Value + rows.First().StartSpacing, rows.First().DesiredLength.GridLayoutUnitType);
        rows.Last().DesiredLength = new GridLayoutLength(rows.Last().DesiredLength.Value + rows.Last().EndSpacing, rows.Last().DesiredLength.GridLayoutUnitType);
      }

      #endregion Dispatch height amongst rows

      #region Dispatch spacing amongst rows

      foreach (var item in _filledItems.OrderBy(e => e.RowSpan))
      {
        var rows = Rows.Skip(item.Row).Take(item.RowSpan).ToArray();

        // subtract spacing
        rows.First().DesiredLength = new GridLayoutLength(rows.First().DesiredLength.Value - rows.First().StartSpacing, rows.First().DesiredLength.GridLayoutUnitType);
        rows.Last().DesiredLength = new GridLayoutLength(rows.Last().DesiredLength.Value - rows.Last().EndSpacing, rows.Last().DesiredLength.GridLayoutUnitType);

        // apply min size distribution
        var contentLength = rows.Sum(e => e.DesiredLength.Value + e.DesiredExtentLength);
        var contentMissingLength = item.MinHeight + item.ExtentSize.Height - contentLength;
        if (contentMissingLength > 0)
        {
          ApplyEquallyDistribution(rows, contentMissingLength, (RCData e) => e.DesiredExtentLength, (RCData e, double v) => e.DesiredExtentLength = v);
        }

        // add spacing
        rows.First().DesiredLength = new GridLayoutLength(rows.First().DesiredLength.Value + rows.First().StartSpacing, rows.First().DesiredLength.GridLayoutUnitType);
        rows.Last().DesiredLength = new GridLayoutLength(rows.Last().DesiredLength.Value + rows.Last().EndSpacing, rows.Last().DesiredLength.GridLayoutUnitType);
      }

      #endregion Dispatch spacing amongst rows

      #region Compress rows (if AreRowsFrozen)

      total = 0;
      foreach (var row in _rowData.Where(e => e.Items.Count > 0))
      {
        if (row.ActualLength < row.DesiredLength.Value)
        {
          total += row.DesiredLength.Value - row.ActualLength;
          row.ActualLength = row.DesiredLength.Value;
        }
        else if (!row.DesiredLength.IsStar && row.ActualLength > row.DesiredLength.Value)
        {
          row.BackedDesiredLength = row.DesiredLength.Value;
          row.DesiredLength = new GridLayoutLength(row.ActualLength);
        }
      }

      if (total > 0 && AreRowsFrozen && _stretchableRows.Length > 0)
      {
        DispatchExtraSpace(-total, _stretchableRows, true, true);
      }

      #endregion Compress rows (if AreRowsFrozen)

      #region Round

      // Desired, extent and used sizes are rounded only when UseLayoutRounding is set.
      _desiredSize = new Size(
        ApplyLayoutRounding(Columns.Sum(c => c.DesiredLength.Value)),
        ApplyLayoutRounding(Rows.Sum(r => r.DesiredLength.Value)));

      _extentSize = new Size(
        ApplyLayoutRounding(Columns.Sum(c => c.DesiredExtentLength)),
        ApplyLayoutRounding(Rows.Sum(r => r.DesiredExtentLength)));

      _usedSize = new Size(
        ApplyLayoutRounding(Columns.Sum(c => c.ActualLength)),
        ApplyLayoutRounding(Rows.Sum(r => r.ActualLength)));

      #endregion Round
    }

    /// <summary>
    /// Distributes available space.
    /// </summary>
    /// <param name="width">Available width.</param>
    /// <param name="height">Available height.</param>
    private void DispatchAvailableSpace(double width, double height)
    {
      // An infinite dimension leaves the used size as computed; otherwise the difference between
      // available and used size is given to, or taken from, the stretchable tracks.
      if (!double.IsPositiveInfinity(width))
      {
        width -= _usedSize.Width;
        if (width != 0 && _stretchableColumns.Length > 0)
        {
          // The value returned by DispatchExtraSpace is added, so the used size reflects the space
          // that was actually applied.
          _usedSize.Width += DispatchExtraSpace(width, _stretchableColumns, _hasStaredColumns, AreColumnsFrozen);
        }
      }

      if (!double.IsPositiveInfinity(height))
      {
        height -= _usedSize.Height;
        if (height != 0 && _stretchableRows.Length > 0)
        {
          _usedSize.Height += DispatchExtraSpace(height, _stretchableRows, _hasStaredRows, AreRowsFrozen);
        }
      }
    }

    /// <summary>
    /// Gets the location of the provided grid <paramref name="item"/>.
    /// </summary>
    /// <param name="item">The grid item.</param>
    /// <returns>The grid item location.</returns>
    private Point Location(GridLayoutItem item)
    {
      double x = Columns.Take(item.Column).Sum(e => e.ActualLength);
      // An item starts after the full lengths of preceding tracks plus its own first track's start
      // half-gap.
      x += _columnData[item.Column].StartSpacing;

      double y = Rows.Take(item.Row).Sum(e => e.ActualLength);
      y += _rowData[item.Row].StartSpacing;

      return new Point(
        ApplyLayoutRounding(System.Math.Max(0, x)),
        ApplyLayoutRounding(System.Math.Max(0, y)));
    }

    /// <summary>
    /// Gets the given size of the provided grid <paramref name="item"/>.
    /// </summary>
    /// <param name="item">The grid item.</param>
    /// <returns>The grid item slot.</returns>
    private Size Slot(GridLayoutItem item)
    {
      double width = Columns.Skip(item.Column).Take(item.ColumnSpan).Sum(e => e.ActualLength);
      // Example: spanned lengths 50 and 60, start spacing 1.5 and end spacing 1.5 give a slot
      // width of 107.
      width -= _columnData[item.Column].StartSpacing + _columnData[item.Column + item.ColumnSpan - 1].EndSpacing;

      double height = Rows.Skip(item.Row).Take(item.RowSpan).Sum(e => e.ActualLength);
      height -= _rowData[item.Row].StartSpacing + _rowData[item.Row + item.RowSpan - 1].EndSpacing;

      return new Size(
        ApplyLayoutRounding(System.Math.Max(0, width)),
        ApplyLayoutRounding(System.Math.Max(0, height)));
    }

    /// <summary>
    /// Measures grid items that request to be measured.
    /// </summary>
    private void MeasureMinSize()
    {
      bool itemMinSizeChanged = false;
      foreach (var item in _filledItems)
      {
        // Each child is measured at infinity to get its natural size, which becomes the item's
        // minimum; this is the only place MinWidth/MinHeight receive real values after being reset
        // to NaN.
        item.Element.Measure(Infinity);
        // NaN never equals anything, so an item whose min size was reset always counts as changed
        // and forces a new dispatch.
        if (item.MinWidth != item.Element.DesiredSize.Width || item.MinHeight != item.Element.DesiredSize.Height)
        {
          item.MinWidth = item.Element.DesiredSize.Width;
          item.MinHeight = item.Element.DesiredSize.Height;
          itemMinSizeChanged = true;
        }
      }

      // SetUpRCData rebuilds the track membership and stretchable sets, after which the desired
      // sizes must be recomputed even if no child's min size changed.
      if (SizePoliciesDirty)
      {
        SetUpRCData();
        itemMinSizeChanged = true;
      }

      if (itemMinSizeChanged)
      {
        // The previous extent is kept so the enclosing layout is only notified when the policy or
        // the extent actually changed.
        var extentSize = _extentSize;
        DispatchDesiredSize();
        // A starred layout reports the total of column weights as its star value; otherwise it
        // asks to be sized as a container.
        GridLayoutLength layoutPolicyWidth =
          _hasStaredColumns ?
            new GridLayoutLength(Columns.Sum(e => e.Weight), GridLayoutUnitType.Star) :
            GridLayoutLength.Container;
        GridLayoutLength layoutPolicyHeight =
          _hasStaredRows ?
            new GridLayoutLength(Rows.Sum(e => e.Weight), GridLayoutUnitType.Star) :
            GridLayoutLength.Container;

        // GridLayoutChild is created lazily, only once a policy has to be reported to an enclosing
        // layout.
        if (_layoutPolicyWidth != layoutPolicyWidth ||
            _layoutPolicyHeight != layoutPolicyHeight ||
            _extentSize != extentSize)
        {
          _layoutPolicyWidth = layoutPolicyWidth;
          _layoutPolicyHeight = layoutPolicyHeight;
          if (_gridLayoutChild == null)
          {
            _gridLayoutChild = GridLayoutChild.Create(this);
          }

          _gridLayoutChild.UpdateElementPolicy(layoutPolicyWidth, layoutPolicyHeight, _extentSize);
        }
      }
    }

    /// <summary>
    /// Rounds (or not) a value basing upon the <see cref="UIElement.UseLayoutRounding"/> property.
    /// </summary>
    /// <param name="v">The value being processed.</param>
    /// <returns>A number.</returns>
    private double ApplyLayoutRounding(double v)
    {
      if (!UseLayoutRounding)
      {
        return v;
      }

      return System.Math.Round(v);
    }

    /// <summary>
    /// Measures the content in preparation for arranging it during the
    /// arrange pass.
    /// This is an override of the <see cref="FrameworkElement.MeasureOverride"/>
    /// method.
    /// </summary>
    /// <param name="availableSize">The available size that this object
    /// can give to child objects. Infinity (double.PositiveInfinity) can be
    /// specified as a value to indicate that the object will size to whatever
    /// content is available.</param>
    /// <returns>The size that this object determines it requires during layout,
    /// based on the given available size.</returns>
    protected override Size MeasureOverride(Size availableSize)
    {
      // For row or column rules the items follow the children, so a child added or removed since
      // they were built rebuilds them.
      if (LayoutRule != Layout.LayoutRule.Grid && Items.Count(i => !i.IsEmpty) != Children.Count)
      {
        _columnCount = _rowCount = 0;
        _contentFrozen = false;
      }

      if (!_contentFrozen)
      {
        SetUpContent();
      }

      if (_updatedItems.Count > 0)
      {
        SetUpUpdatedItems();
      }

      // Measurement repeats until no child's desired size differs from the min size recorded by
      // MeasureMinSize, or from the size it took in its slot on the pass before; each pass
      // re-reads min sizes, re-dispatches space and re-measures children in their slots.
      bool hasDesiredSizeChanged;
      var slotSizes = new Dictionary<GridLayoutItem, Size>();
      do
      {
        MeasureMinSize();
        hasDesiredSizeChanged = false;

        // With an unbounded available size there is nothing to dispatch and children are only
        // measured at infinity inside MeasureMinSize, so the loop runs once.
        if (availableSize != Infinity)
        {
          // Available space is never taken below the desired size, so DispatchAvailableSpace only
          // grows stretchable tracks here; shrinking happens only when the desired size itself is
          // smaller than the used size.
          DispatchAvailableSpace(
            System.Math.Max(availableSize.Width, _desiredSize.Width),
            System.Math.Max(availableSize.Height, _desiredSize.Height));
          if (_gridLayoutChild != null)
          {
            // The enclosing layout is asked to re-measure when this panel needs more room than it
            // was offered.
            if (_desiredSize.Width > availableSize.Width || _desiredSize.Height > availableSize.Height)
            {
              _gridLayoutChild.InvalidateParent();
            }
          }

          Size size;
          foreach (var item in _filledItems)
          {
            size = Slot(item);
            // Auto-sized items are measured with unbounded width so their desired size reflects
            // their natural width rather than the slot.
            if (item.Width.IsAuto)
            {
              size.Width = double.PositiveInfinity;
            }

            if (item.Height.IsAuto)
            {
              size.Height = double.PositiveInfinity;
            }

            item.Element.Measure(size);
            // A mismatch with the recorded min size means the child's size depends on the
            // constraint, so another pass is needed with the new min size, unless the child took
            // the same size on the pass before, which another pass would not change.
            Size slotSize;
            if ((item.MinWidth != item.Element.DesiredSize.Width || item.MinHeight != item.Element.DesiredSize.Height)
              && !(slotSizes.TryGetValue(item, out slotSize) && slotSize == item.Element.DesiredSize))
            {
              hasDesiredSizeChanged = true;
            }

            slotSizes[item] = item.Element.DesiredSize;
          }
        }
      }
      while (hasDesiredSizeChanged);

      return _desiredSize;
    }

    /// <summary>
    /// When implemented in a derived class, positions child elements and
    /// determines a size for a <see cref="FrameworkElement"/> derived
    /// class. This is an override of the
    /// <see cref="FrameworkElement.ArrangeOverride"/> method.
    /// </summary>
    /// <param name="finalSize">The final area within the parent that this
    /// object should use to arrange itself and its children.</param>
    /// <returns>The actual size that is used after the element is arranged in
    /// layout.</returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
      DispatchAvailableSpace(
        System.Math.Max(finalSize.Width, _desiredSize.Width),
        System.Math.Max(finalSize.Height, _desiredSize.Height));

      Point location;
      Size slot;
      foreach (var item in _filledItems)
      {
        location = Location(item);
        slot = Slot(item);
        // A slot that overruns the final size by rounding is shifted back one unit, then clipped
        // to the remaining room.
        if (location.X + slot.Width > finalSize.Width)
        {
          location.X -= 1;
        }

        if (location.Y + slot.Height > finalSize.Height)
        {
          location.Y -= 1;
        }

        slot = new Size(
          System.Math.Max(0, System.Math.Min(finalSize.Width - location.X, slot.Width)),
          System.Math.Max(0, System.Math.Min(finalSize.Height - location.Y, slot.Height)));
        item.Element.Arrange(new Rect(location, slot));
      }

      if (_gridLines != null)
      {
        // Grid lines are laid over the used size, which can differ from finalSize.
        ArrangeGridLines(_usedSize.Width, _usedSize.Height);
      }

      return finalSize;
    }

    #endregion
  }
}
