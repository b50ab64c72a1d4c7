/*
 * Renders a clickable thumbnail for one grid type. It shows the plain image on load and after the
 * pointer leaves, and the "_a" image while the pointer is over it. The tooltip is the type's
 * localized description, and a left click raises GridSelected with that type. Image files are
 * resolved from the assembly's Images/Grids folder by the name from GridTypesHelper.ImageName; for
 * GridType3x2 these are 3x2.png and 3x2_a.png.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace CameraView.Grids
{
    public partial class GridButton : Grid
    {
        public event EventHandler<GridSelectedEventAgrs> GridSelected;

        private readonly GridTypes _gridType;
        public GridButton(GridTypes gridType)
        {
            InitializeComponent();
            _gridType = gridType;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            string imageName = GridTypesHelper.ImageName(_gridType);
            Image.Source = new BitmapImage(new Uri("/CameraView;component/Images/Grids/" + imageName + "_a.png", UriKind.Relative));
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            string imageName = GridTypesHelper.ImageName(_gridType);
            Image.Source = new BitmapImage(new Uri("/CameraView;component/Images/Grids/" + imageName + ".png", UriKind.Relative));
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            string imageName = GridTypesHelper.ImageName(_gridType);
            Image.Source = new BitmapImage(new Uri("/CameraView;component/Images/Grids/" + imageName + ".png", UriKind.Relative));
            Tooltip.Content = GridTypesHelper.TypeDescription(_gridType);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GridSelected != null)
                GridSelected(this, new GridSelectedEventAgrs() { GridType = _gridType });
        }
    }
}
