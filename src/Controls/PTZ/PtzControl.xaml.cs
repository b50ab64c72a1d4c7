/*
 * Drives a camera's pan, tilt, zoom, focus, home and preset commands from mouse events, and sends
 * each one through a PtzRequester supplied after construction. The requester's capabilities decide
 * which direction arrows, zoom, focus and auto-focus parts are shown, and they may come in later
 * through the GotPtzCaps event. Pressing a direction or zoom element starts a request, and leaving
 * an element stops it and restores its border look. The presets list opens in a popup above the
 * control, and while it is open, root-level mouse handlers are attached so that a click elsewhere
 * closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrirarelLib.PTZ;

namespace CameraView.Controls.PTZ {
	public partial class PtzControl {
		/// <summary>
		/// Stays null until SetPtzRequester runs; every command handler uses it without a check, so
		/// that call has to come before any user input.
		/// </summary>
		private PtzRequester ptzRequester;

		public PtzControl() {
			InitializeComponent();
			Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
			Application.Current.RootVisual.MouseRightButtonDown -= RootVisualOnMouseLeftButtonDown;
		}

		/// <summary>
		/// Closes the presets popup and detaches itself from both root mouse events, so it runs
		/// only while the popup is shown.
		/// </summary>
		private void RootVisualOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if(sender.GetType() != TbPresets.GetType()) {
				PresetsPopUp.IsOpen = false;
				Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
				Application.Current.RootVisual.MouseRightButtonDown -= RootVisualOnMouseLeftButtonDown;
			}
		}

		public void SetPtzRequester(PtzRequester ptzRequester) {
			this.ptzRequester = ptzRequester;
			// Subscribing before the first SetPtzCaps call means that capabilities which are not
			// loaded yet will still be applied when they arrive.
			this.ptzRequester.GotPtzCaps += ptzRequester_GotPtzCaps;
			SetPtzCaps();
		}

		private void ptzRequester_GotPtzCaps(object sender, EventArgs e) {
			// The handler removes itself after one notification, then marshals SetPtzCaps onto the
			// UI thread, because the event may be raised off that thread.
			ptzRequester.GotPtzCaps -= ptzRequester_GotPtzCaps;
			Dispatcher.BeginInvoke(new Action(SetPtzCaps));
		}

		private void SetPtzCaps() {
			// With no capabilities the whole control stays collapsed, and the event subscription
			// is kept so that a later GotPtzCaps can show it.
			if(ptzRequester.PtzCapabilities == null) {
				GrControl.Visibility = Visibility.Collapsed;
				return;
			}

			ptzRequester.GotPtzCaps -= ptzRequester_GotPtzCaps;

			var caps = ptzRequester.PtzCapabilities;

			GrControl.Visibility = Visibility.Visible;
			ZoomBorder.Visibility = caps.ZoomSupports ? Visibility.Visible : Visibility.Collapsed;
			FocusBorder.Visibility = caps.ManualFocusSupports || caps.AutoFocusSupports ? Visibility.Visible : Visibility.Collapsed;
			BAutoFocus.Visibility = caps.AutoFocusSupports ? Visibility.Visible : Visibility.Collapsed;

			// Each arrow shows if the direction is supported for either stepped or continuous
			// movement; for example, Left in only the continuous flags is enough.
			ImgLeft.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Left)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Left) ? Visibility.Visible : Visibility.Collapsed;
			ImgTop.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Up)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Up) ? Visibility.Visible : Visibility.Collapsed;
			ImgRight.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Right)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Right) ? Visibility.Visible : Visibility.Collapsed;
			ImgBottom.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Down)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.Down) ? Visibility.Visible : Visibility.Collapsed;
			ImgLeftTop.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.LeftUp)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.LeftUp) ? Visibility.Visible : Visibility.Collapsed;
			ImgRightTop.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.RightUp)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.RightUp) ? Visibility.Visible : Visibility.Collapsed;
			ImgRightBottom.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.RightDown)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.RightDown) ? Visibility.Visible : Visibility.Collapsed;
			ImgLeftBottom.Visibility = caps.SupportedMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.LeftDown)
					|| caps.SupportedContiniousMoveDirections.HasFlag(BrirarelLib.ConfigObjects.PanTiltDirection.LeftDown) ? Visibility.Visible : Visibility.Collapsed;

			// The stylus cursor marks the surface as clickable for MoveTo when the camera supports
			// absolute positioning.
			Cursor = caps.MoveToSupports ? Cursors.Stylus : Cursors.Arrow;
		}

		private void UpElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// The first Move argument is vertical (positive is up) and the second is horizontal
			// (positive is right); the diagonal handlers below combine the two signs in the same
			// way.
			ptzRequester.Move(10, 0);
			e.Handled = true;
		}

		private void DownElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(-10, 0);
			e.Handled = true;
		}

		private void LeftElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(0, -10);
			e.Handled = true;
		}

		private void RightElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(0, 10);
			e.Handled = true;
		}

		private void UIElement_MouseLeave(object sender, MouseEventArgs e) {
			// Stop is sent before the cast, so movement ends even when the sender is not a Border.
			ptzRequester.Stop();
			var border = sender as Border;

			if(border == null) {
				return;
			}

			border.Background = new SolidColorBrush(Colors.Transparent);
			border.BorderBrush = Resources["OrangeRedBrush"] as SolidColorBrush;
		}

		private void ZoomIn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Zoom and focus take a direction of 1 or -1, inward or outward.
			ptzRequester.Zoom(1);
			e.Handled = true;
		}

		private void ZoomOut_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Zoom(-1);
			e.Handled = true;
		}

		private void FocusIn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.StartChangeFocus(1);
			e.Handled = true;
		}

		private void FocusOut_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.StartChangeFocus(-1);
			e.Handled = true;
		}

		private void AutoFocus_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.SetAutoFocus();
			e.Handled = true;
		}

		private void UIElement_OnMouseEnter(object sender, MouseEventArgs e) {
			var border = sender as Border;

			if(border == null) {
				return;
			}

			// On hover the element fills with ButtonBrush; MouseLeave later resets it to
			// transparent with the OrangeRedBrush resource border.
			border.BorderBrush = ButtonBrush;
			border.Background = ButtonBrush;
		}

		private void TransparentElement_OnMouseEnter(object sender, MouseEventArgs e) {
			var border = sender as Border;

			if(border == null) {
				return;
			}

			border.Background = ButtonBrush;
		}

		private void HomeButton_Click(object sender, MouseButtonEventArgs e) {
			ptzRequester.GoHome();
			e.Handled = true;
		}

		#region Diagonal move events
		private void ImgLeftTop_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Left-up combines up (10) with left (-10).
			ptzRequester.Move(10, -10);
			e.Handled = true;
		}

		private void ImgLeftBottom_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(-10, -10);
			e.Handled = true;

		}

		private void ImgRightBottom_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(-10, 10);
			e.Handled = true;
		}

		private void ImgRightTop_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ptzRequester.Move(10, 10);
			e.Handled = true;
		}
		#endregion

		private void Presets_TextBox_Click(object sender, MouseButtonEventArgs e) {
			// Assumes 20 pixels per preset row; for example, 3 presets gives 60, capped at
			// LbPresets.MaxHeight, and the negated value lifts the popup above its anchor by that
			// much.
			int height = ptzRequester.Presets.Length*20;
			var offset = -(height < LbPresets.MaxHeight ? height : LbPresets.MaxHeight);
			ShowPresetsPopup(offset, PresetsPopUp.HorizontalOffset);
			e.Handled = true;
		}

		private void ShowPresetsPopup(double vertcalOffset, double horizontalOffset) {
			// These root handlers are how an outside click closes the popup; they are removed
			// again on close or on a preset choice.
			Application.Current.RootVisual.MouseLeftButtonDown += RootVisualOnMouseLeftButtonDown;
			Application.Current.RootVisual.MouseRightButtonDown += RootVisualOnMouseLeftButtonDown;
			LbPresets.ItemsSource = ptzRequester.Presets;
			PresetsPopUp.VerticalOffset = vertcalOffset;
			PresetsPopUp.HorizontalOffset = horizontalOffset;
			// Clearing the selection before opening means that picking the same preset as last
			// time still raises SelectionChanged.
			LbPresets.SelectedIndex = -1;
			PresetsPopUp.IsOpen = true;
		}

		private void LbPresets_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
			var selectedItem = LbPresets.SelectedItem;
			// The reset to -1 raises this handler with no item, and returning here keeps it from
			// sending a preset command.
			if(selectedItem == null) {
				return;
			}

			// The preset's position in the list is the index sent to the camera, so the list order
			// must match ptzRequester.Presets.
			int index = LbPresets.Items.IndexOf(selectedItem);
			ptzRequester.GoToPreset(index);
			PresetsPopUp.IsOpen = false;
			Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
			Application.Current.RootVisual.MouseRightButtonDown -= RootVisualOnMouseLeftButtonDown;
		}

		public void ShowPresetsPopup(MouseEventArgs mouseButtonEventArgs) {
			int height = ptzRequester.Presets.Length*20;

			var h = height < LbPresets.MaxHeight ? height : LbPresets.MaxHeight;
			// Places the popup above the pointer: for example, pointer Y 200 over GrControl with 3
			// presets gives 200 - 60 - 40 = 100.
			var vOffset = mouseButtonEventArgs.GetPosition(GrControl).Y - h - 40;

			var hOffset = mouseButtonEventArgs.GetPosition(PresetsGrid).X;
			ShowPresetsPopup(vOffset, hOffset);
		}

		public void MoveTo(double pX, double pY) {
			// Passes the coordinates through unchanged; the caller works out their meaning and
			// range.
			ptzRequester.MoveTo(pX, pY);
		}
	}
}
