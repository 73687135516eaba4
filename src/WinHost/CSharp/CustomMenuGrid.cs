namespace WinHost.CSharp
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Provides a customized grid menu.</summary>
    public class CustomMenuGrid : Grid
    {
        /// <summary>
        /// Defaults to 5 columns. A change rebuilds the row and column definitions through
        /// OnGridColumnsChanged and keeps the current max item count.
        /// </summary>
        public static readonly DependencyProperty GridColumnsProperty = DependencyProperty.Register("GridColumns", typeof(int), typeof(CustomMenuGrid), new FrameworkPropertyMetadata(5, new PropertyChangedCallback(OnGridColumnsChanged)));
        private int m_GridItems;
        private int m_MaxItems;

        /// <summary>Initializes a new instance of the <see cref="CustomMenuGrid"/> class.</summary>
        public CustomMenuGrid()
        {
            // Default sizing: 100 items over 5 columns gives 100 / 5 + 2 = 22 rows.
            this.InitGrid(100, this.GridColumns);
        }

        /// <summary>Initializes a new instance of the <see cref="CustomMenuGrid"/> class using the specified number of max items.</summary>
        /// <param name="maxItems">The maximum number of items.</param>
        public CustomMenuGrid(int maxItems)
        {
            this.InitGrid(maxItems, this.GridColumns);
        }

        /// <summary>Initializes a new instance of the <see cref="CustomMenuGrid"/> class using the specified numbert of max items and column count.</summary>
        /// <param name="maxItems">The max number of items.</param>
        /// <param name="columnCount">The column count.</param>
        public CustomMenuGrid(int maxItems, int columnCount)
        {
            this.InitGrid(maxItems, columnCount);
        }

        #region Dependency Properties

        /// <summary>Gets or sets the GridColumns property.</summary>
        public int GridColumns
        {
            get { return (int)this.GetValue(GridColumnsProperty); }
            set { this.SetValue(GridColumnsProperty, value); }
        }
        #endregion Dependency Properties

        /// <summary>Initializes the grid using the specified max items and column count.</summary>
        /// <param name="maxItems">The maximum number of items.</param>
        /// <param name="columnCount">The column count.</param>
        private void InitGrid(int maxItems, int columnCount)
        {
            this.m_MaxItems = maxItems;
            // Cleared first because this also runs on every GridColumns change; without clearing,
            // the definitions would pile up.
            this.ColumnDefinitions.Clear();
            this.RowDefinitions.Clear();

            for (int i = 0; i < columnCount; i++)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Two rows beyond the regular ones: the second to last holds the other item and the
            // last holds the none item. A part row counts as a whole one, so 7 items over 5
            // columns give 2 + 2 = 4 rows. A column count of zero makes this divide by zero.
            int rowCount = (this.m_MaxItems + this.ColumnDefinitions.Count - 1) / this.ColumnDefinitions.Count + 2;
            while (this.RowDefinitions.Count < rowCount)
            {
                this.RowDefinitions.Add(new RowDefinition());
            }
        }

        private void ConfigureOtherItem(UIElement otherItem)
        {
            Grid.SetColumnSpan(otherItem, this.ColumnDefinitions.Count);
            Grid.SetColumn(otherItem, 0);
            // Spans every column of the second-to-last row.
            Grid.SetRow(otherItem, this.RowDefinitions.Count - 2);
        }

        private void ConfigureNoneItem(UIElement noneItem)
        {
            Grid.SetColumnSpan(noneItem, this.ColumnDefinitions.Count);
            Grid.SetColumn(noneItem, 0);
            // Spans every column of the last row.
            Grid.SetRow(noneItem, this.RowDefinitions.Count - 1);
        }

        /// <summary>Called when the visual children have changed.</summary>
        /// <param name="visualAdded">The added visual object.</param>
        /// <param name="visualRemoved">The removed visual object.</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // one item removed
            if (visualRemoved != null)
            {
                // Other and none items sit in their own rows and are never counted in m_GridItems.
                if (visualRemoved is ELRORIAMenuItemBase && ((ELRORIAMenuItemBase)visualRemoved).IsCustomMenuOtherItem)
                {
                    // remove other item, do nothing
                }
                else if (visualRemoved is ELRORIAMenuItemBase && ((ELRORIAMenuItemBase)visualRemoved).IsCustomMenuNoneItem)
                {
                    // remove none item, do nothing
                }
                else
                {
                    // Only the count drops; items already placed keep their cells.
                    this.m_GridItems--;
                }
            }

            // one item added
            if (visualAdded != null)
            {
                var control = visualAdded as UIElement;

                if (visualAdded is ELRORIAMenuItemBase && ((ELRORIAMenuItemBase)visualAdded).IsCustomMenuOtherItem)
                {
                    // configure the other item
                    this.ConfigureOtherItem(control);
                }
                else if (visualAdded is ELRORIAMenuItemBase && ((ELRORIAMenuItemBase)visualAdded).IsCustomMenuNoneItem)
                {
                    // configure the none item
                    this.ConfigureNoneItem(control);
                }
                else
                {
                    // configure a regular item
                    this.m_GridItems++;

                    // Items past m_MaxItems get no position, so they keep whatever Row and Column
                    // they already have (0 and 0 if never set).
                    if (this.m_GridItems <= this.m_MaxItems)
                    {
                        // Row-major fill from the 1-based count: with 5 columns the 7th item has
                        // index 6, so it goes to column 1, row 1.
                        int column = (this.m_GridItems - 1) % this.ColumnDefinitions.Count;
                        int row = (this.m_GridItems - 1) / this.ColumnDefinitions.Count;
                        Grid.SetRow(control, row);
                        Grid.SetColumn(control, column);
                    }
                }
            }
        }

        /// <summary>Called when the GridColumns property changed.</summary>
        /// <param name="e">The event args.</param>
        protected virtual void OnGridColumnsChanged(DependencyPropertyChangedEventArgs e)
        {
            this.InitGrid(this.m_MaxItems, (int)e.NewValue);
        }

        /// <summary>Called when the GridColumns property changed.</summary>
        /// <param name="objGrid">The dependency object.</param>
        /// <param name="e">The event args.</param>
        private static void OnGridColumnsChanged(DependencyObject objGrid, DependencyPropertyChangedEventArgs e)
        {
            ((CustomMenuGrid)objGrid).OnGridColumnsChanged(e);
        }
    }
}
