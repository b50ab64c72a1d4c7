/*
 * Sound button with a pop-up volume slider. A left click raises SoundSwitched, and hovering opens
 * the pop-up only while ApplicationState.IsSoundOn is true. _mouseOverPopup becomes true when the
 * pointer enters the slider grid, so leaving the button then does not close the pop-up; leaving
 * the pop-up closes it and resets the flag. Slider changes are forwarded through ValueChanged and
 * stored in ApplicationState.SoundVolume.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CameraView.Controls
{
    public partial class SoundSliderControl
    {
        private bool _mouseOverPopup;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        public event EventHandler<EventArgs> SoundSwitched;

        protected virtual void OnSoundSwitched()
        {
            var handler = SoundSwitched;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            var handler = ValueChanged;
            if (handler != null) handler(this, e);
        }

        public SoundSliderControl()
        {
            InitializeComponent();
        }

        private void ActionsPanelSwitchSound_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnSoundSwitched();
        }

        private void ActionsPanelSwitchSound_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (ApplicationState.IsSoundOn)
            {
                SoundSliderPopUp.IsOpen = true;
            }
        }

        private void SoundSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The event is raised before SoundVolume is updated, so handlers that read
            // ApplicationState.SoundVolume still see the previous value.
            OnValueChanged(e);
            ApplicationState.SoundVolume = SoundSlider.Value;
        }

        private void SoundSliderPopUp_OnMouseLeave(object sender, MouseEventArgs e)
        {
            _mouseOverPopup = false;
            SoundSliderPopUp.IsOpen = false;
        }

        private void ActionsPanelSwitchSound_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!_mouseOverPopup)
            {
                SoundSliderPopUp.IsOpen = false;
            }
        }

        private void SliderGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            _mouseOverPopup = true;
            SoundSliderPopUp.IsOpen = true;
        }
    }
}
