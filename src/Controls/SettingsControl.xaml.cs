/*
 * Fills the dialog's controls from ApplicationState when it is constructed, then on Button_Click
 * writes every control back and saves. After saving, it pushes the frame rate to Brirarel when
 * that object exists, and it switches language only if the short language code differs from the
 * one captured at load. The network id and change-password controls are hidden unless the login
 * looks like a cloud account. Ctrl+0 reveals the debug options. Changing the password hides this
 * control until the password window closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrirarelLib.Utils;

namespace CameraView.Controls {
    public partial class SettingsControl {
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public SettingsControl() {
            InitializeComponent();
            // Cloud mode means the login contains "@": "user@host" keeps the network id and
            // password controls, while "admin" hides them.
            if (!IsCloud) {
                TbNetworkId.Visibility = Visibility.Collapsed;
                GridNetworkId.Visibility = Visibility.Collapsed;
                BtnChangePassword.Visibility = Visibility.Collapsed;
            }
            // This must run after InitializeComponent, because it writes to the named controls
            // created there.
            SetSettings();
        }

        private static bool IsCloud {
            get { return ApplicationState.Settings["login"].ToString().Contains("@"); }
        }

        /// <summary>
        /// Holds the language code read at load, which Button_Click compares against to decide
        /// whether a switch is needed.
        /// </summary>
        private string _lastLang;

        private void SetSettings() {
            ApplicationState.LoadSettings();
            // A ratio matching none of these three cases leaves every radio button in its XAML
            // default state.
            switch (ApplicationState.RatioValue.Ratio) {
                case ApplicationState.RatioValues.Uniform:
                    RbtnRatioUniform.IsChecked = true;
                    break;
                case ApplicationState.RatioValues.Fill:
                    RbtnRatioFill.IsChecked = true;
                    break;
                case ApplicationState.RatioValues.Auto:
                    RbtnRatioAuto.IsChecked = true;
                    break;
            }
            CbEnableH264.IsChecked = ApplicationState.EnableH264;
            NumFrameRate.Value = ApplicationState.FrameRate;
            CbShowDebugInfo.IsChecked = ApplicationState.ShowDebugInfo;
            CbShowChannelDescription.IsChecked = ApplicationState.ShowChannelDescription;
            NumNetworkId.Value = ApplicationState.NetworkId;
            // The debug checkboxes are revealed here only when debug info is already enabled.
            // Otherwise only Ctrl+0 reveals them.
            if (ApplicationState.ShowDebugInfo)
                ShowDebugInfo();
            _lastLang = ClChangeLanguage.GetShortLanguage();
        }

        private void ShowDebugInfo() {
            CbShowDebugInfo.Visibility = Visibility.Visible;
            CbEnableH264.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // The checks run Auto, Fill, then Uniform, so a later checked button overrides an
            // earlier one. If none is checked, the ratio keeps its previous value.
            if (RbtnRatioAuto.IsChecked == true)
                ApplicationState.RatioValue.Ratio = ApplicationState.RatioValues.Auto;
            if (RbtnRatioFill.IsChecked == true)
                ApplicationState.RatioValue.Ratio = ApplicationState.RatioValues.Fill;
            if (RbtnRatioUniform.IsChecked == true)
                ApplicationState.RatioValue.Ratio = ApplicationState.RatioValues.Uniform;
            ApplicationState.FrameRate = (int)NumFrameRate.Value;
            // An indeterminate (null) checkbox is stored as false.
            ApplicationState.EnableH264 = CbEnableH264.IsChecked ?? false;
            ApplicationState.ShowDebugInfo = CbShowDebugInfo.IsChecked ?? false;
            ApplicationState.ShowChannelDescription = CbShowChannelDescription.IsChecked ?? false;
            ApplicationState.NetworkId = (int) NumNetworkId.Value;
            // Settings are saved before the camera and language updates.
            ApplicationState.SaveSettings();
            if (ApplicationState.Brirarel != null)
                ApplicationState.Brirarel.UpdateFpsOnAllCamers(ApplicationState.FrameRate);
            if (_lastLang != ClChangeLanguage.GetShortLanguage())
                ClChangeLanguage.SwitchToSelectedLanguage();
            DialogResult = true;
        }

        private void UIElement_OnKeyUp(object sender, KeyEventArgs e) {
            // The modifiers must be exactly Control, so Ctrl+Shift+0 does nothing. Key.D0 is the
            // top-row 0, not the numpad 0.
            if (Keyboard.Modifiers == ModifierKeys.Control &&
                e.Key == Key.D0) {
                ShowDebugInfo();
            }
        }

        private void BtnChangePassword_Click(object sender, RoutedEventArgs e) {
            try {
                // Hidden while the password window is open. changePassword_Closed makes it visible
                // again.
                Visibility = Visibility.Collapsed;
                var changePasswordWindow = new PasswordEditControl();
                changePasswordWindow.Show();
                changePasswordWindow.Closed += changePassword_Closed;
            } catch (Exception ex) {
                // Any exception from creating or showing the window is logged and not rethrown.
                SLogger.LogException(ex);
            }
        }

        private void changePassword_Closed(object sender, EventArgs e) {
            Visibility = Visibility.Visible;
        }
    }
}
