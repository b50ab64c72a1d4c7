/*
 * Turns clicks on the playback buttons, a speed list in a popup and a pair of date and time
 * pickers into SpeedChanged, DirectionChanged, Stopped and GoToTime events for the host to handle.
 * The host pushes the current position in through SetTimeStamp. The pickers show local time, and
 * GetSelectedTime converts their values back to UTC. A handler on the application root closes the
 * popup on clicks elsewhere; it is attached in the constructor and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CameraView.Controls
{
    public class ArchiveSpeedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Rate multiplier read from the chosen list item, such as 0.5 or 20.
        /// </summary>
        public double Speed;
    }

    public class ArchiveDirectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// True from the forward button, false from the back button.
        /// </summary>
        public bool IsForward;
    }

    public class ArchiveGoToTimeEventArgs : EventArgs
    {
        /// <summary>
        /// UTC value built by GetSelectedTime.
        /// </summary>
        public DateTime SelectedTime;
    }

    public partial class ArchivePanel
    {
        public event EventHandler<ArchiveSpeedChangedEventArgs> SpeedChanged;
        public event EventHandler<ArchiveDirectionChangedEventArgs> DirectionChanged;
        public event EventHandler Stopped;
        public event EventHandler<ArchiveGoToTimeEventArgs> GoToTime;

        protected virtual void OnGoToTime(DateTime time)
        {
            // With no subscribers the event is null, so raising is skipped; the other raisers
            // follow the same pattern.
            if (GoToTime != null)
                GoToTime(this, new ArchiveGoToTimeEventArgs {SelectedTime = time});
        }

        protected virtual void OnStopped()
        {
            if (Stopped != null)
                Stopped(this, EventArgs.Empty);
        }

        protected virtual void OnDirectionChanged(bool isForward)
        {
            if (DirectionChanged != null)
                DirectionChanged(this, new ArchiveDirectionChangedEventArgs { IsForward = isForward });
        }

        protected virtual void OnSpeedChanged(double speed)
        {
            if (SpeedChanged != null)
                SpeedChanged(this, new ArchiveSpeedChangedEventArgs { Speed = speed });
        }

        public ArchivePanel()
        {
            InitializeComponent();
            Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
            // This handler stays on the application root until ArchivePanel_OnUnloaded removes it.
            Application.Current.RootVisual.MouseLeftButtonDown += RootVisualOnMouseLeftButtonDown;
        }

        private void RootVisualOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() != TbSpeed.GetType())
                SpeedsPopUp.IsOpen = false;
        }

        public void SetTimeStamp(DateTime timestamp)
        {
            // Shown as local time; GetSelectedTime turns the picked value back into UTC.
            DpDatePicker.SelectedDate = timestamp.ToLocalTime();
            TpTimePicker.Value = timestamp.ToLocalTime();
        }
   
        private void ArchiveGoToTime_Button_Click(object sender, RoutedEventArgs e)
        {
            OnGoToTime(GetSelectedTime());
        }

        public void AllowChangeTime()
        {
            // The style comes from this control's own Resources; a missing key yields null through
            // the as cast.
            TpTimePicker.TimeUpDownStyle = Resources["TimeUpDownBlack"] as Style;
        }

        private void ArchiveLbSpeeds_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as after the item list is replaced, sends no speed.
            if (LbSpeeds.SelectedItem == null)
                return;

            // Takes the leading number with at most one decimal digit: "0.5x" gives "0.5" and
            // "10x" gives "10". The invariant culture makes the dot the decimal separator under
            // any UI culture.
            Regex regex = new Regex(@"\d+\.?\d?");
            string speed = regex.Matches(LbSpeeds.SelectedItem.ToString())[0].ToString();
            OnSpeedChanged(Double.Parse(speed, CultureInfo.InvariantCulture));
            SpeedsPopUp.IsOpen = false;
        }

        private void ArchiveForward_Button_Click(object sender, RoutedEventArgs e)
        {
            OnDirectionChanged(true);
        }

        private void ArchiveSpeed_TextBox_Click(object sender, MouseButtonEventArgs e)
        {
            LbSpeeds.ItemsSource = new List<string>{"0.1x", "0.2x","0.5x","1x","2x","5x","10x","20x"};
            SpeedsPopUp.IsOpen = true;
            // Marking the click handled keeps the root visual's handler, attached with +=, from
            // closing the popup that was just opened.
            e.Handled = true;
        }

        private void ArchiveBack_Button_Click(object sender, RoutedEventArgs e)
        {
            OnDirectionChanged(false);
        }

        private void ArchiveStop_Button_Click(object sender, RoutedEventArgs e)
        {
            OnStopped();
        }

        private DateTime GetSelectedTime()
        {
            // A missing date or time falls back to the parts of the current UTC clock.
            var date = DateTime.UtcNow;
            if (DpDatePicker.SelectedDate != null)
                date = DpDatePicker.SelectedDate.Value;

            var time = DateTime.UtcNow;
            if (TpTimePicker.Value != null)
                time = TpTimePicker.Value.Value;

            // The result has Kind Unspecified, so ToUniversalTime treats it as local time: at
            // UTC+3, a picked 12:00 becomes 09:00 UTC.
            var selectedDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
            return selectedDateTime.ToUniversalTime();
        }

        private void ArchivePanel_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
        }
    }
}
