/*
 * Provides the top command bar: a button for each default grid layout, plus settings, channel
 * selection, logout and a live clock. Each grid button's GridSelected event is re-raised with this
 * panel as sender, so listeners subscribe here and not to individual buttons. The buttons are
 * created in the Loaded handler, while the constructor starts the clock's dispatcher timer and, if
 * ApplicationState.Brirarel exists, its keep-alive session timer. Logout ends the session and then
 * reloads the start page, keeping the language choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using BrirarelLib.Utils;

namespace CameraView.Grids
{
    public partial class CommandButtonsPanel : UserControl
    {   
        public event EventHandler<GridSelectedEventAgrs> GridSelected;
        public event EventHandler SettingsClicked;
        public event EventHandler SelectChannelsRequested;

        protected virtual void OnSelectChannelsRequested()
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            var handler = SelectChannelsRequested;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public CommandButtonsPanel()
        {
            InitializeComponent();
            StartTimer();
            if (ApplicationState.Brirarel != null)
                ApplicationState.Brirarel.StartKeepAliveSessionTimer();
        }

        private void LoadGridButtons()
        {
            foreach (GridTypes gridType in GridTypesHelper.GridTypesAllowedByDefault)
            {
                var button = new GridButton(gridType);
                GridButtons.Children.Add(button);
                button.GridSelected += GridButton_GridSelected;
            }
        }

        private void GridButton_GridSelected(object sender, GridSelectedEventAgrs args)
        {
            if (GridSelected != null)
                GridSelected(this, args);
        }

        private void LogOutButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a lang query parameter is carried over, so the start page opens in the same
            // language; with no parameter the URL is plain index.html.
            string lang = "";
            if (HtmlPage.Document.QueryString.ContainsKey("lang"))
            {
                lang = "?lang=" + HtmlPage.Document.QueryString["lang"];
            }
            var url = new Uri("index.html" + lang, UriKind.Relative);
            // The session delete is sent before navigating, because leaving the page stops any
            // further code in this control from running.
            ApplicationState.Brirarel.SendDeleteUserSession();
            try
            {
                HtmlPage.Window.Navigate(url);
            }
            catch(Exception ex)
            {
                // Navigation errors are logged, not rethrown, so a failed redirect does not bring
                // down the UI thread.
                SLogger.LogException(ex);
            }
        }

        private void SettingsButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SettingsClicked != null)
                SettingsClicked(this, new EventArgs());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadGridButtons();
        }

        private void StartTimer()
        {
            var timer = new System.Windows.Threading.DispatcherTimer();
            // A 300 ms tick, faster than once a second, means the displayed second changes at most
            // about 0.3 s late.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer.Tick += DigitalClockUpdate_Tick;
            timer.Start();
        }

        public void DigitalClockUpdate_Tick(Object o, EventArgs sender)
        {
            // "H:mm:ss" is 24-hour time with no leading zero on the hour, e.g. 9:05:07.
            TbTime.Text = DateTime.Now.ToString("H:mm:ss");
        }

        private void SelectChannels_OnClick(object sender, RoutedEventArgs e)
        {
            OnSelectChannelsRequested();
        }
    }
}
