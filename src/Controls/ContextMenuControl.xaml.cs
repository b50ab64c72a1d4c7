/*
 * Turns clicks on the context menu's items into plain events for the hosting view, and switches
 * which items are shown or enabled for the normal, no-channel, archive and full-screen modes. Each
 * click handler calls a protected On method, which raises the matching event. Each Set…VisualState
 * method sets its own fixed list of items, so any item a method does not set keeps what an earlier
 * call gave it. For example, only the archive and full-screen states set
 * ContextWatchFullScreenMenuItem, and only the full-screen state sets ContextPtzPresetsMenuItem.
 * The sound icon follows ApplicationState.IsSoundOn while the sound item is enabled; SwitchSound
 * changes only that icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CameraView.Controls
{
    public partial class ContextMenuControl
    {
        public event EventHandler<EventArgs> SelectChannel;

        /// <summary>
        /// Copying the delegate to a local before the null check means an unsubscribe between the
        /// check and the call cannot leave a null to invoke; the other On methods here follow the
        /// same pattern.
        /// </summary>
        protected virtual void OnSelectChannel()
        {
            var handler = SelectChannel;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> FullScreen;

        protected virtual void OnFullScreen()
        {
            var handler = FullScreen;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ArchiveFullScreen;

        protected virtual void OnArchiveFullScreen()
        {
            var handler = ArchiveFullScreen;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Screenshot;

        protected virtual void OnScreenshot()
        {
            var handler = Screenshot;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Hide;

        protected virtual void OnHide()
        {
            var handler = Hide;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Sound;

        protected virtual void OnSound()
        {
            var handler = Sound;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike the other events, this one carries mouse arguments, so subscribers can place the
        /// presets list near the pointer.
        /// </summary>
        public event EventHandler<System.Windows.Input.MouseEventArgs> ShowPtzPresets;

        protected virtual void OnShowPtzPresets(System.Windows.Input.MouseEventArgs mouseEventArgs)
        {
            var handler = ShowPtzPresets;
            if (handler != null) handler(this, mouseEventArgs);
        }

        public ContextMenuControl()
        {
            InitializeComponent();
        }

        private void ContextSelectChannelMunu_Click(object sender, RoutedEventArgs e)
        {
            OnSelectChannel();
        }

        private void ContextFullScreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OnFullScreen();
        }

        private void ContextArchiveFullScreenMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            OnArchiveFullScreen();
        }

        private void ContextScreenshotMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OnScreenshot();
        }

        private void ContextHideMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OnHide();
        }

        private void ContextSoundMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OnSound();
        }

        /// <summary>
        /// showArchive only enables or disables the archive item; the item stays visible either
        /// way, while the sound item is always collapsed in this mode.
        /// </summary>
        public void SetNormalVisualState(bool showArchive)
        {
            ContextHideMenuItem.Visibility = Visibility.Visible;
            ContextHideSeparator.Visibility = Visibility.Visible;
            ContextFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelSeparator.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;
            // IsEnabled and the visual state are set together so the item's look matches whether
            // it can be clicked.
            if (showArchive)
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Normal", true);
            }
            else
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Disabled", true);
            }
            ContextSoundMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only channel selection and its separator stay visible, since every other action needs a
        /// channel.
        /// </summary>
        public void SetNoChannelVisualState()
        {
            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelSeparator.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Collapsed;
            ContextSoundMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The archive full-screen item is collapsed and the watch full-screen item is shown in its
        /// place.
        /// </summary>
        public void SetArchiveVisualState(bool showSound)
        {
            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelSeparator.Visibility = Visibility.Collapsed;
            ContextWatchFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;
            ContextSoundMenuItem.Visibility = Visibility.Visible;

            // When sound is unavailable, the item is disabled and always shows the off icon,
            // whatever ApplicationState.IsSoundOn holds.
            if (showSound)
            {
                ContextSoundMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Normal", true);
                SoundContextMenuItemPicture.Source = ApplicationState.IsSoundOn
                    ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png",
                        UriKind.Relative))
                    : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
                        UriKind.Relative));
            }
            else
            {
                ContextSoundMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Disabled", true);
                SoundContextMenuItemPicture.Source =
                    new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// showPtz defaults to false, so callers that leave it out hide the PTZ presets item.
        /// </summary>
        public void SetFullScreenVisualState(bool showArchive, bool showSound, bool showPtz = false)
        {
            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelSeparator.Visibility = Visibility.Collapsed;
            ContextWatchFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;

            if (showArchive)
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Normal", true);
            }
            else
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Disabled", true);
            }
            ContextSoundMenuItem.Visibility = Visibility.Visible;
            if (showSound)
            {
                ContextSoundMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Normal", true);
                SoundContextMenuItemPicture.Source = ApplicationState.IsSoundOn
                    ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png",
                        UriKind.Relative))
                    : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
                        UriKind.Relative));
            }
            else
            {
                ContextSoundMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Disabled", true);
                SoundContextMenuItemPicture.Source =
                    new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png", UriKind.Relative));
            }

            ContextPtzPresetsMenuItem.Visibility = showPtz ? Visibility.Visible : Visibility.Collapsed;
            
        }
        
        /// <summary>
        /// Changes only the icon; it sets neither the item's enabled state nor ApplicationState.
        /// </summary>
        public void SwitchSound(bool soundOn)
        {
            SoundContextMenuItemPicture.Source = soundOn
		    ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png",
			    UriKind.Relative))
		    : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
			    UriKind.Relative));
        }

        private void ContextPtzPresetsMenuItem_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // The click gives only RoutedEventArgs, which has no position, so the stored
            // MainPage.LastMousePos is passed on instead.
            OnShowPtzPresets(MainPage.LastMousePos);
        }
    }
}
