/*
 * Shows one ChannelContainer full screen and drives it through a private ChannelContainerManager,
 * switching between live and archive playback. An archive request from the container detaches the
 * current stream and starts archive playback from the requested time. A full-screen request while
 * in archive mode goes back to live video. Closing the view, by the close image or a double click,
 * detaches the stream, clears the manager and raises ExitFullscreen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrirarelLib.ConfigObjects;
using BrirarelLib.BrirarelManagerFiles;

namespace CameraView.Brirarel
{
	/// <summary>
	/// Represents a full screen view in which a single, selected camera fills the entire screen
	/// </summary>
	public partial class FullScreenDisplay
	{
		/// <summary>
		/// Holds only this view's container. Archive mode replaces the manager's list with it
		/// alone.
		/// </summary>
		ChannelContainerManager _camerasManager;

		public FullScreenDisplay()
		{
			InitializeComponent();
			Init();
		}

		private void Init()
		{
			ChannelContainer.ArchiveRequested = cc_ArchiveRequested;
			ChannelContainer.FullScreenRequested = cc_FullScreenRequested;
			ChannelContainer.Selected = true;
			ChannelContainer.FullScreenMode = true;
			_camerasManager = new ChannelContainerManager();
		}

		private void cc_ArchiveRequested(object sender, ChannelContainer.ArchiveRequestedEventArgs args)
		{
			// The current stream is always detached first. Null args or a speed of 0 leave the
			// view stopped.
			StopLocal();
			if (args == null)
				return;
			if (args.Speed != 0)
			{
				// Read before StartArchiveLocal runs, so the initial timeline bounds are set only
				// when archive playback starts from live mode.
				bool needToInitilizeArchive = !ChannelContainer.ArchiveMode;
				StartArchiveLocal(ChannelContainer, args.StartTime, args.Speed, args.IsForward, args.OneFrameOnly);
				if (needToInitilizeArchive)
				{
					_camerasManager.SetInitialArchiveBounds(args.StartTime);
				}
				if (args.OneFrameOnly)
				{
                    ChannelContainer.OneFrameOnlyRequested = true;
				}
			}
		}

		private void cc_FullScreenRequested(object sender, EventArgs args)
		{
			// Only acts in archive mode, switching it back to the live stream.
			if (!ChannelContainer.ArchiveMode) 
				return;

			StopLocal();
			StartVideo(ChannelContainer);
		}

		private void StopLocal()
		{
			StopCamera(ChannelContainer);
		}

		private void StopCamera(ChannelContainer channelContainer)
		{
            // Detaches by LastChannelId. Unlike the manager's StopCamera, there is no check for an
            // empty id.
            ApplicationState.Brirarel.GetFrameChannel(channelContainer.LastChannelId).FullDetachFromQueue(channelContainer.Id);
		}

		/// <summary>
		/// Is triggered when the displayed image is closed
		/// </summary>
		public event EventHandler ExitFullscreen;

		/// <summary>
		/// Triggers the stream to the given camera to be played
		/// for the selected camera
		/// </summary>
		public void StartVideo(ChannelContainer camera)
		{
			// Copies the camera's description onto the view's own container. If there is no
			// manager, it navigates to the login page instead.
			CommonStart(camera);
			if (ApplicationState.Brirarel == null)
				return;
			_camerasManager.AddCamera(ChannelContainer);
			ChannelContainer.EnableFullScreenView();

            ApplicationState.Brirarel.UpdateCamerasWithDelay();
		}

		/// <summary>
		/// Displays the stream
		/// </summary>
		public void Show()
		{
			Storyboard.Begin();
			Visibility = Visibility.Visible;
			ChannelContainer.StartAnimation();
		}


		/// <summary>
		/// Starts archive playback paused on a single frame and always sets the initial timeline
		/// bounds around startTime.
		/// </summary>
		public void StartArchiveFromMultiPicture(ChannelContainer camera, DateTime startTime, double speed = 1, bool isForward = true)
		{
			Storyboard.Begin();
			ChannelContainer.ArchiveStopped = false;
			ChannelContainer.OneFrameOnlyRequested = true;
			ChannelContainer.FirstTimeStarted = true;
			StartArchiveLocal(camera, startTime, speed, isForward, true);
			_camerasManager.SetInitialArchiveBounds(startTime);
		}

		/// <summary>
		/// Triggers the stream to the given camera to be archived
		/// for the selected camera
		/// </summary>
		private void StartArchiveLocal(
            ChannelContainer camera, DateTime startTime, double speed = 1, bool isForward = true, bool oneFrameOnly = false)
        {
            // Must come before StartArchive, which requires exactly one container in the manager's
            // list. CommonStart must also run first so that StartArchive reads the copied
            // description.
            _camerasManager.AddArchiveCamera(ChannelContainer);
            CommonStart(camera);
            _camerasManager.StartArchive(startTime, speed, isForward, oneFrameOnly);
            ChannelContainer.ArchiveSpeed = speed;
            ChannelContainer.IsForward = isForward;
            ChannelContainer.EnableArchiveFullScreenView();

		}

		/// <summary>
		/// The given camera may be a different container, such as one from the multi-picture grid.
		/// Only its description is copied here.
		/// </summary>
		private void CommonStart(ChannelContainer camera)
		{
            if (ApplicationState.Brirarel == null)
            {
                var uri = new Uri("/Login", UriKind.Relative);
                ApplicationState.NavigationService.Navigate(uri);
                return;
            }

		    ChannelDescription cd = camera.Description;
            if (cd == null)
                return;
            ChannelContainer.Description = cd;
	    }

		/// <summary>
		/// Stops the stream to the selected camera, and exists full screen mode.
		/// </summary>
		private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Visibility = Visibility.Collapsed;
			Stop();
		}

		private void Stop()
		{
            // Detaches and clears only when a channel is set. ExitFullscreen is raised either way.
            if (ChannelContainer.Description != null)
            {
                ChannelContainer.ArchiveTimeLine.Clear();
                StopCamera(ChannelContainer);
                ApplicationState.Brirarel.UpdateCameras();
                _camerasManager.ClearAndStopTimers();
            }

		    if (ExitFullscreen != null)
		    {
		        ExitFullscreen(this, new EventArgs());
		    }
	  }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click anywhere on this element closes the view, the same way the close
            // image does.
            if (e.ClickCount > 1)
            {
                Visibility = Visibility.Collapsed;
                Stop();
            }
        }
	}
}
