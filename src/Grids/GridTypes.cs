#region

using System.Windows;
using System.Windows.Controls;
using CameraView.Controls.ChannelSelection;
using CameraView.Brirarel;
using BrirarelLib.ConfigObjects;
using BrirarelLib.BrirarelManagerFiles;

#endregion

namespace CameraView.Grids
{
    /// <summary>
    /// Most values equal the cell count; values in the 1000 range mark an alternate layout with the
    /// same count, such as 3x2 beside GridType6 and 4x2 beside GridType8.
    /// </summary>
    public enum GridTypes
    {
        /// <summary>
        /// Zero is the default value of the enum and means no known layout.
        /// </summary>
        GridTypeUnknown = 0,

        // Одна ячейка
        GridType1 = 1,

        // Две ячейки
        GridType2 = 2,

        // Четыре ячейки
        GridType4 = 4,

        // 6 ячеек
        GridType3x2 = 1006,

        // Шесть ячеек
        GridType6 = 6,

        // Семь ячеек
        GridType7 = 7,

        // Восемь ячеек
        GridType4x2 = 1008,

        // Восемь ячеек
        GridType8 = 8,

        // Девять ячеек
        GridType9 = 9,

        // 10 ячеек
        GridType10 = 10,

        // 12 ячеек
        GridType12 = 12,

        GridType13 = 13,

        // 16 ячеек
        GridType16 = 16,

        // 20 ячеек
        GridType20 = 20,

        // 24 ячейки
        GridType24 = 24,

        // 25 ячеек
        GridType25 = 25,

        // 36 ячеек
        GridType36 = 36,

        // 64 ячейки
        GridType64 = 64,

        // 100 ячеек
        GridType100 = 100
    }
}
