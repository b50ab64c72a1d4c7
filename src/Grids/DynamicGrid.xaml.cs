/*
 * Lays out user controls in a Grid whose shape comes from a GridTypes value: equal rows and
 * columns, with some cells optionally merged into larger square tiles. Each added control is
 * wrapped in a DraggableGridItem, and both get the same row, column and span. A slot number is
 * mapped to a cell index by skipping cells that an enlarged tile covers. When a dragged item is
 * dropped over another, the two swap cells and spans. UpdatePositions then refreshes each item's
 * pixel center and corners, which the drop hit test reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrirarelLib.Utils;

namespace CameraView.Grids
{
    public partial class DynamicGrid : UserControl
    {
        private GridTypes _gridType;
        public GridTypes GridType { get { return _gridType; } }

        /// <summary>
        /// Cell indices (row * Columns + column) where an enlarged tile is anchored. Each anchor's
        /// tile covers (1 + _span) cells in each direction, starting from the anchor and extending
        /// right and down.
        /// </summary>
        private int[] _spannedNumbers = new int[] { };
        /// <summary>
        /// Extra rows and columns each anchored tile spans beyond one; 0 means no tile is enlarged.
        /// </summary>
        private int _span;
        private int _rows;
        private int _columns;

        public DynamicGrid(GridTypes gridType)
        {
            InitializeComponent();
            SetGridType(gridType);
        }

        public int Rows
        {
            get { return _rows; }
            // Rebuilding the definitions with default star sizing gives every row an equal share
            // of the height. Children already placed are not moved.
            set
            {
                _rows = value;
                LayoutRoot.RowDefinitions.Clear();
                for (int i = 0; i < _rows; i++)
                {
                    LayoutRoot.RowDefinitions.Add(new RowDefinition());
                }
            }
        }

        public int Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                LayoutRoot.ColumnDefinitions.Clear();
                for (int i = 0; i < _columns; i++)
                {
                    LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
        }

        public event EventHandler Rearranged;

        /// <summary>
        /// Converts a slot number into a cell index by adding one for every cell covered by a tile
        /// other than its anchor. The loop bound rereads checkNumber, so each skipped cell extends
        /// the search. An offset from an anchor is split into a column part by % and a row part by
        /// /. Example for GridType6 (3 columns, span 1, anchor 0, covered cells 1, 3, 4): slot 1
        /// becomes 2 at n=1 and stays 2. Slot 2 becomes 3 at n=1, 4 at n=3 and 5 at n=4, so it
        /// lands in cell 5 (row 1, column 2).
        /// </summary>
        private int GetInsertNumber(int number)
        {
            int checkNumber = number;
            for (int n = 0; n <= checkNumber; n++)
                checkNumber += _spannedNumbers.Count(spannedCell => n > spannedCell && ((n - spannedCell)%Columns) < (_span + 1)
                    && ((n - spannedCell)/Columns) < (_span + 1));
            return checkNumber;
        }

        public void AddChild(UserControl control, int number)
        {
            // Slot 0 always maps to cell 0, because no cell before it can be covered.
            if (number == 0)
            {
                AddChildToCell(control, number);
                return;
            }
            AddChildToCell(control, GetInsertNumber(number));
        }

        /// <summary>
        /// Runs when a drag ends. It finds the first other item whose area contains the dragged
        /// item's center moved by its drag offset, then swaps the two items' placement. Any
        /// exception is logged instead of propagated.
        /// </summary>
        private void cc_Moved(object sender, EventArgs e)
        {
            try
            {
                DraggableGridItem draggableGridItem = sender as DraggableGridItem;
                if (draggableGridItem == null)
                    return;
                foreach (UIElement child in LayoutRoot.Children)
                {
                    DraggableGridItem childControl = child as DraggableGridItem;
                    if (childControl != null)
                    {
                        if (childControl == draggableGridItem)
                            continue;
                        if (
                            childControl.ContainsPoint(new Point(draggableGridItem.Center.X + draggableGridItem.LocalTranslateTransform.X,draggableGridItem.Center.Y + draggableGridItem.LocalTranslateTransform.Y)))
                        {
                            int firstRow = Grid.GetRow(draggableGridItem);
                            int firstColumn = Grid.GetColumn(draggableGridItem);
                            int firstRowSpan = Grid.GetRowSpan(draggableGridItem);
                            int firstColumnSpan = Grid.GetColumnSpan(draggableGridItem);

                            int secondRowSpan = Grid.GetRowSpan(childControl);
                            int secondColumnSpan = Grid.GetColumnSpan(childControl);
                            int secondRow = Grid.GetRow(childControl);
                            int secondColumn = Grid.GetColumn(childControl);

                            // Spans are swapped along with positions, so the layout's shape stays
                            // the same and only the contents trade places. For example, a single
                            // tile dropped on the 2x2 tile at (0,0) takes over the 2x2 area.
                            Grid.SetRow(draggableGridItem, secondRow);
                            Grid.SetColumn(draggableGridItem, secondColumn);
                            Grid.SetRowSpan(draggableGridItem, secondRowSpan);
                            Grid.SetColumnSpan(draggableGridItem, secondColumnSpan);

                            Grid.SetRow(childControl, firstRow);
                            Grid.SetColumn(childControl, firstColumn);
                            Grid.SetRowSpan(childControl, firstRowSpan);
                            Grid.SetColumnSpan(childControl, firstColumnSpan);

                            // The inner controls get the same values as their wrappers, because
                            // GridTypesHelper.GetNumber reads row and column from a UserControl to
                            // recover its slot.
                            UserControl firstUc = draggableGridItem.GetChildren()[0] as UserControl;
                            UserControl secondUc = childControl.GetChildren()[0] as UserControl;

                            Grid.SetRow(firstUc, secondRow);
                            Grid.SetColumn(firstUc, secondColumn);
                            Grid.SetRowSpan(firstUc, secondRowSpan);
                            Grid.SetColumnSpan(firstUc, secondColumnSpan);

                            Grid.SetRow(secondUc, firstRow);
                            Grid.SetColumn(secondUc, firstColumn);
                            Grid.SetRowSpan(secondUc, firstRowSpan);
                            Grid.SetColumnSpan(secondUc, firstColumnSpan);
                            // Positions are recomputed before Rearranged is raised, so the next
                            // hit test uses the swapped geometry.
                            UpdatePositions();
                            if (Rearranged != null)
                                Rearranged(this, new EventArgs());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SLogger.LogException(ex);
            }
        }

        private void AddChildToCell(UserControl control, int number)
        {
            // Example with 3 columns: cell 5 becomes row 1, column 2.
            int row = number / Columns;
            int column = number % Columns;
            AddChild(control, row, column);
        }

        private void AddChild(UserControl control, int row, int column)
        {
            var child = new DraggableGridItem();
            child.Moved += cc_Moved;
            child.StartDragging += grid_StartDragging;
            child.AddChild(control);
            LayoutRoot.Children.Add(child);
            // If this cell is an anchor, both the wrapper and the inner control are widened and
            // heightened by _span.
            foreach (var spanned in _spannedNumbers)
            {
                if (row * Columns + column == spanned)
                {
                    Grid.SetColumnSpan(control,1 +_span);
                    Grid.SetRowSpan(control, 1 + _span);
                    Grid.SetColumnSpan(child, 1 + _span);
                    Grid.SetRowSpan(child, 1 + _span);
                }
            }
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            Grid.SetRow(child, row);
            Grid.SetColumn(child, column);
        }

        /// <summary>
        /// Geometry is refreshed at drag start, because the control may have been resized since
        /// positions were last computed.
        /// </summary>
        void grid_StartDragging(object sender, EventArgs e)
        {
            UpdatePositions();
        }

        public void RemoveChild(UserControl control)
        {
            LayoutRoot.Children.Remove(control);
        }

        private void SetGridType(GridTypes gridType)
        {
            _gridType = gridType;
            Rows = GridTypesHelper.GetRows(gridType);
            Columns = GridTypesHelper.GetColumns(gridType);
            _span = GridTypesHelper.GetSpan(gridType);
            _spannedNumbers = GridTypesHelper.GetSpannedCells(gridType);
        }

        public void ClearChildren()
        {
            LayoutRoot.Children.Clear();
        }

        /// <summary>
        /// Stores each item's center and two corners in LayoutRoot pixel coordinates, based on its
        /// cell and span. Example: width 900 with 3 columns gives 300 per column, so an item at
        /// column 0 with span 2 has center x 300, Corner1 x 0 and Corner2 x 600.
        /// </summary>
        public void UpdatePositions()
        {
            int rowCount = LayoutRoot.RowDefinitions.Count;
            int columnCount = LayoutRoot.ColumnDefinitions.Count;
            foreach (UIElement child in LayoutRoot.Children)
            {
                DraggableGridItem childControl = child as DraggableGridItem;
                if (childControl != null)
                {
                    int firstRow = Grid.GetRow(childControl);
                    int firstColumn = Grid.GetColumn(childControl);
                    int firstRowSpan = Grid.GetRowSpan(childControl);
                    int firstColumnSpan = Grid.GetColumnSpan(childControl);
                    childControl.Center =
                        new Point(
                            LayoutRoot.ActualWidth / columnCount * firstColumn +
                            LayoutRoot.ActualWidth / columnCount * firstColumnSpan * 0.5,
                            LayoutRoot.ActualHeight / rowCount * firstRow +
                            LayoutRoot.ActualHeight / rowCount * firstRowSpan * 0.5);
                    childControl.Corner1 =
                        new Point(
                            LayoutRoot.ActualWidth / columnCount * firstColumn,
                            LayoutRoot.ActualHeight / rowCount * firstRow);
                    childControl.Corner2 = new Point(LayoutRoot.ActualWidth / columnCount * (firstColumn + firstColumnSpan),
                                                         LayoutRoot.ActualHeight / rowCount * (firstRow + firstRowSpan));
                }
            }
        }

        /// <summary>
        /// Called on Loaded, because ActualWidth and ActualHeight are only known once layout has
        /// run.
        /// </summary>
        private void LayoutRoot_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdatePositions();
        }
    }
}
