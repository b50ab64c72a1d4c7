/*
 * Supplies everything known about each GridTypes value: localized text, tile capacity, image name
 * and layout geometry. The geometry consists of rows, columns, the span of enlarged tiles and the
 * cells where those tiles are anchored. Square layouts, whose capacities are perfect squares,
 * derive rows and columns from the square root of capacity and have no enlarged tiles. The other
 * layouts read fixed tables. The helper also picks a grid type large enough for a given channel
 * count, and GetNumber turns a control's row and column back into its slot number, the inverse of
 * DynamicGrid's slot-to-cell mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CameraView.Grids
{
    public static class GridTypesHelper
    {
        /// <summary>
        /// A new list is built on each read, so callers may change it freely. Its ten entries are
        /// in non-decreasing capacity order (1, 4, 6, 6, 7, 8, 9, 10, 13, 16), which
        /// GetGridTypeByChannelNum needs to return the smallest fit.
        /// </summary>
        public static List<GridTypes> GridTypesAllowedByDefault
        {
            get { return new List<GridTypes>() { GridTypes.GridType1, GridTypes.GridType4, GridTypes.GridType6, GridTypes.GridType3x2, GridTypes.GridType7, GridTypes.GridType8, GridTypes.GridType9, GridTypes.GridType10, GridTypes.GridType13, GridTypes.GridType16 }; }
        }
        public static List<GridTypes> GridTypesLocked
        {
            get { return new List<GridTypes>() { GridTypes.GridType1}; }
        }
        
        public static int MaxGridTypesInClient = 10; 

        /// <summary>
        /// GridType3x2 shares GridType6's text and GridType4x2 shares GridType8's, since their
        /// capacities match. Any unlisted value, such as GridTypeUnknown, gets GridType1's text.
        /// </summary>
        public static string TypeDescription(GridTypes type)
        {
            switch (type)
            {
                case GridTypes.GridType1:
                    return Localization.Localization.GridType1;
                case GridTypes.GridType2:
                    return Localization.Localization.GridType2;
                case GridTypes.GridType4:
                    return Localization.Localization.GridType4;
                case GridTypes.GridType6:
                case GridTypes.GridType3x2:
                    return Localization.Localization.GridType6;
                case GridTypes.GridType7:
                    return Localization.Localization.GridType7;
                case GridTypes.GridType8:
                case GridTypes.GridType4x2:
                    return Localization.Localization.GridType8;
                case GridTypes.GridType9:
                    return Localization.Localization.GridType9;
                case GridTypes.GridType10:
                    return Localization.Localization.GridType10;
                case GridTypes.GridType12:
                    return Localization.Localization.GridType12;
                case GridTypes.GridType13:
                    return Localization.Localization.GridType13;
                case GridTypes.GridType16:
                    return Localization.Localization.GridType16;
                case GridTypes.GridType20:
                    return Localization.Localization.GridType20;
                case GridTypes.GridType24:
                    return Localization.Localization.GridType24;
                case GridTypes.GridType25:
                    return Localization.Localization.GridType25;
                case GridTypes.GridType36:
                    return Localization.Localization.GridType36;
                case GridTypes.GridType64:
                    return Localization.Localization.GridType64;
                case GridTypes.GridType100:
                    return Localization.Localization.GridType100;
                default:
                    return Localization.Localization.GridType1;
            }
        }

        public static string TypeDescriptionShort(GridTypes type)
        {
            return "";
        }

        /// <summary>
        /// Declared as an extension method, so callers can write gridType.TypeCapacity(). It
        /// returns the number of tiles the layout shows, and 1 for unlisted values.
        /// </summary>
        public static int TypeCapacity(this GridTypes type)
        {
            switch (type)
            {
                case GridTypes.GridType1:
                    return 1;
                case GridTypes.GridType2:
                    return 2;
                case GridTypes.GridType4:
                    return 4;
                case GridTypes.GridType6:
                case GridTypes.GridType3x2:
                    return 6;
                case GridTypes.GridType7:
                    return 7;
                case GridTypes.GridType8:
                case GridTypes.GridType4x2:
                    return 8;
                case GridTypes.GridType9:
                    return 9;
                case GridTypes.GridType10:
                    return 10;
                case GridTypes.GridType12:
                    return 12;
                case GridTypes.GridType13:
                    return 13;
                case GridTypes.GridType16:
                    return 16;
                case GridTypes.GridType20:
                    return 20;
                case GridTypes.GridType24:
                    return 24;
                case GridTypes.GridType25:
                    return 25;
                case GridTypes.GridType36:
                    return 36;
                case GridTypes.GridType64:
                    return 64;
                case GridTypes.GridType100:
                    return 100;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Unlike TypeDescription, GridType3x2 and GridType4x2 get their own names here, so they
        /// show thumbnails distinct from GridType6 and GridType8.
        /// </summary>
        public static string ImageName(GridTypes type)
        {
            switch (type)
            {
                case GridTypes.GridType1:
                    return "1";
                case GridTypes.GridType2:
                    return "2";
                case GridTypes.GridType4:
                    return "4";
                case GridTypes.GridType3x2:
                    return "3x2";
                case GridTypes.GridType6:
                    return "6";
                case GridTypes.GridType7:
                    return "7";
                case GridTypes.GridType4x2:
                    return "4x2";
                case GridTypes.GridType8:
                    return "8";
                case GridTypes.GridType9:
                    return "9";
                case GridTypes.GridType10:
                    return "10";
                case GridTypes.GridType12:
                    return "12";
                case GridTypes.GridType13:
                    return "13";
                case GridTypes.GridType16:
                    return "16";
                case GridTypes.GridType20:
                    return "20";
                case GridTypes.GridType24:
                    return "24";
                case GridTypes.GridType25:
                    return "25";
                case GridTypes.GridType36:
                    return "36";
                case GridTypes.GridType64:
                    return "64";
                case GridTypes.GridType100:
                    return "100";
                default:
                    return "1";
            }
        }

        /// <summary>
        /// Returns true exactly for capacities 1, 4, 9, 16, 25, 36, 64 and 100, all perfect
        /// squares, whose rows and columns come from the square root of capacity.
        /// </summary>
        public static bool IsEqualSizeGrid(GridTypes type)
        {
            switch (type)
            {
                case GridTypes.GridType1:
                    return true;
                case GridTypes.GridType2:
                    return false;
                case GridTypes.GridType4:
                    return true;
                case GridTypes.GridType6:
                    return false;
                case GridTypes.GridType3x2:
                    return false;
                case GridTypes.GridType7:
                    return false;
                case GridTypes.GridType8:
                    return false;
                case GridTypes.GridType4x2:
                    return false;
                case GridTypes.GridType9:
                    return true;
                case GridTypes.GridType10:
                    return false;
                case GridTypes.GridType12:
                    return false;
                case GridTypes.GridType13:
                    return false;
                case GridTypes.GridType16:
                    return true;
                case GridTypes.GridType20:
                    return false;
                case GridTypes.GridType24:
                    return false;
                case GridTypes.GridType25:
                    return true;
                case GridTypes.GridType36:
                    return true;
                case GridTypes.GridType64:
                    return true;
                case GridTypes.GridType100:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This is an insertion sort by capacity. Equal capacities keep enum order because the
        /// insert goes after every entry that is not larger. GridTypeUnknown is left out.
        /// </summary>
        public static List<GridTypes> SortedGridTypes
        {
            get
            {
                var result = new List<GridTypes>();
                // Enum.GetValues yields values in declaration order, which sets the order among
                // equal capacities.
                foreach (GridTypes gridType in Enum.GetValues(typeof(GridTypes)))
                {
                    if (gridType == GridTypes.GridTypeUnknown)
                        continue;
                    int insertToIntex = 0;
                    // Example: with result [GridType1, GridType4, GridType6], GridType3x2
                    // (capacity 6) counts all three entries as not larger and is inserted at index
                    // 3.
                    for (int i = 0; i < result.Count; i++)
                        if (TypeCapacity(result[i]) <= TypeCapacity(gridType))
                            insertToIntex++;
                        else
                            break;
                    result.Insert(insertToIntex, gridType);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the first listed type whose capacity is at least num, or the last listed type if
        /// none is large enough. With the default list, num 5 gives GridType6 and num 20 gives
        /// GridType16. An empty list makes First() throw InvalidOperationException.
        /// </summary>
        public static GridTypes GetGridTypeByChannelNum(int num, List<GridTypes> availableGridTypes = null)
        {
            if (availableGridTypes == null)
                availableGridTypes = GridTypesAllowedByDefault;
            GridTypes result = availableGridTypes.First();
            foreach (GridTypes gridType in availableGridTypes)
            {
                result = gridType;
                if (num <= TypeCapacity(gridType))
                    return gridType;
            }
            return result;
        }

        /// <summary>
        /// Only square layouts are considered. It returns the first one that fits, or the last
        /// square one seen if none fits, or the list's first entry if it holds no square layout.
        /// With the default list, num 5 skips the non-square types and returns GridType9.
        /// </summary>
        public static GridTypes GetEqualSizeGridTypeByChannelNum(int num, List<GridTypes> availableGridTypes)
        {
            GridTypes result = availableGridTypes.First();
            foreach (GridTypes gridType in availableGridTypes)
            {
                if (IsEqualSizeGrid(gridType))
                {
                    result = gridType;
                    if (num <= TypeCapacity(gridType))
                        return gridType;
                }
            }
            return result;
        }

        /// <summary>
        /// The extra cells each enlarged tile covers in each direction. In GridType8's 4x4 grid,
        /// span 2 makes one 3x3 tile, and 16 cells minus 9 plus 1 gives capacity 8.
        /// </summary>
        public static int GetSpan(GridTypes gridType)
        {
            if (IsEqualSizeGrid(gridType))
            {
                return 0;
            }
            switch (gridType)
            {
                case GridTypes.GridType6:
                    return 1;
                case GridTypes.GridType7:
                    return 1;
                case GridTypes.GridType8:
                    return 2;
                case GridTypes.GridType10:
                    return 1;
                case GridTypes.GridType13:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Anchor cells are indexed as row * columns + column. GridType7 anchors 0, 2 and 8 in 4
        /// columns, giving three 2x2 tiles plus four single cells: 16 - 3*4 + 3 = 7.
        /// </summary>
        public static int[] GetSpannedCells(GridTypes gridType)
        {
            if (IsEqualSizeGrid(gridType))
            {
                return new int[0];
            }
            switch (gridType)
            {
                case GridTypes.GridType6:
                    return new[] { 0 };
                case GridTypes.GridType7:
                    return new[] { 0, 2, 8 };
                case GridTypes.GridType8:
                    return new[] { 0 };
                case GridTypes.GridType10:
                    return new[] { 0, 2 };
                case GridTypes.GridType13:
                    return new[] { 0 };
                default:
                    return new int[0];
            }
        }

        /// <summary>
        /// Square layouts give ceil(sqrt(capacity)), e.g. 16 gives 4 and 100 gives 10. Names like
        /// 3x2 and 4x2 list columns first: 3 and 4 columns here.
        /// </summary>
        public static int GetColumns(GridTypes gridType)
        {
            if (IsEqualSizeGrid(gridType))
            {
                return (int) Math.Ceiling(Math.Sqrt(TypeCapacity(gridType)));
            }
            switch (gridType)
            {
                case GridTypes.GridType2:
                    return 2;
                case GridTypes.GridType6:
                    return 3;
                case GridTypes.GridType3x2:
                    return 3;
                case GridTypes.GridType7:
                    return 4;
                case GridTypes.GridType8:
                    return 4;
                case GridTypes.GridType4x2:
                    return 4;
                case GridTypes.GridType10:
                    return 4;
                case GridTypes.GridType12:
                    return 4;
                case GridTypes.GridType13:
                    return 4;
                case GridTypes.GridType20:
                    return 5;
                case GridTypes.GridType24:
                    return 6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Paired with GetColumns, these rows multiply to capacity for non-spanned layouts:
        /// GridType12 is 3x4, GridType20 is 4x5, GridType24 is 4x6, GridType3x2 is 2 rows and
        /// GridType4x2 is 2 rows.
        /// </summary>
        public static int GetRows(GridTypes gridType)
        {
            if (IsEqualSizeGrid(gridType))
            {
                return (int) Math.Ceiling(Math.Sqrt(TypeCapacity(gridType)));
            }
            switch (gridType)
            {
                case GridTypes.GridType2:
                    return 1;
                case GridTypes.GridType3x2:
                    return 2;
                case GridTypes.GridType4x2:
                    return 2;
                case GridTypes.GridType6:
                    return 3;
                case GridTypes.GridType7:
                    return 4;
                case GridTypes.GridType12:
                    return 3;
                case GridTypes.GridType8:
                    return 4;
                case GridTypes.GridType10:
                    return 4;
                case GridTypes.GridType13:
                    return 4;
                case GridTypes.GridType20:
                    return 4;
                case GridTypes.GridType24:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Counts the cells up to the control's cell index that are covered by a tile but are not
        /// its anchor, and subtracts them. Example for GridType6 (3 columns, anchor 0, span 1): a
        /// control at row 1, column 2 has index 5. Cells 1, 3 and 4 are covered, so the slot is 5 -
        /// 3 = 2, matching DynamicGrid's mapping of slot 2 to cell 5.
        /// </summary>
        public static int GetNumber(GridTypes gridType, UserControl uc)
        {
            int result = 0;
            int span = GetSpan(gridType);
            int[] spannedNumbers = GetSpannedCells(gridType);
            int columns = GetColumns(gridType);
            int checkedNumber = Grid.GetRow(uc)*columns + Grid.GetColumn(uc);
            for (int i = 0; i <= checkedNumber; i++)
                foreach (int spannedCell in spannedNumbers)
                    if (i > spannedCell && (i - spannedCell) % columns < span + 1
                        && (i - spannedCell) / columns < span + 1)
                    {
                        result++;
                    }
            result = checkedNumber - result;
            return result;
        }

        /// <summary>
        /// Gives the width of one cell, not of a spanned tile, rounded up. Example: 1000 pixels
        /// over 3 columns is 333.33, which becomes 334.
        /// </summary>
        public static int GetCellWidth(UserControl parent, GridTypes gridType, UserControl uc)
        {
            return (int)Math.Ceiling(parent.ActualWidth / GetColumns(gridType));
        }

        /// <summary>
        /// Gives the height of one cell, rounded up in the same way as GetCellWidth but over rows.
        /// </summary>
        public static int GetCellHeight(UserControl parent, GridTypes gridType, UserControl uc)
        {
            return (int)Math.Ceiling(parent.ActualHeight / GetRows(gridType));
        }

    }
}
