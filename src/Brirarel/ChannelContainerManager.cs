/*
 * Keeps a list of on-screen channel containers and connects each one to a frame channel from the
 * shared BrirarelManager. Video queues, plus sound queues where allowed, are sized to the
 * element's laid-out width and height. Adding cameras or starting an archive starts two dispatcher
 * timers, which call UpdatePicture (every 2 ms) and UpdateStat (every 2 s) on every container in
 * the list. When the user picks or clears a channel for a screen, the slot map of the current grid
 * type in ApplicationState is updated and saved. In archive mode the list holds a single
 * container, and bound changes on its timeline request archive fragments. ClearAndStopTimers
 * undoes the subscriptions, detaches the streams and stops the timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CameraView.Grids;
using BrirarelLib;
using BrirarelLib.ConfigObjects;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;
using System.ComponentModel;

namespace CameraView.Brirarel
{
    public class ChannelContainerManager
    {
        public EventHandler FullScreenReuqested;

        private readonly List<ChannelContainer> _cameras = new List<ChannelContainer>();

        /// <summary>
        /// One-shot timer: its tick runs UpdateCahnnelsSizes once and then stops itself, so it
        /// fires 1000 ms after UpdateCahnnelsWithDelay starts it.
        /// </summary>
        private readonly DispatcherTimer _delayedUpdateTimer = new DispatcherTimer()
                                                                   {
                                                                 Interval = new TimeSpan(0, 0, 0, 0, 1000)
                                                             };

        /// <summary>
        /// Loop index shared by both tick handlers. Each handler resets it to 0 before and after
        /// its loop.
        /// </summary>
        private int _lastCamera;

        /// <summary>
        /// Created lazily in StartTimers and kept after StopTimers, so a restart reuses the same
        /// timer instance.
        /// </summary>
        private DispatcherTimer _updatePicturesDispatcherTimer;

        private DispatcherTimer _updateStatTimer;

        public EventHandler ArchiveRequested;

        /// <summary>
        /// Read once from ApplicationState at construction, so a manager replaced later in
        /// ApplicationState is not seen here.
        /// </summary>
        private readonly BrirarelManager _brirarel;

        public ChannelContainerManager()
        {
            _delayedUpdateTimer.Tick += (o, e) =>
                                            {
                                                UpdateCahnnelsSizes();
                                                _delayedUpdateTimer.Stop();
                                            };
            _brirarel = ApplicationState.Brirarel;
        }

        /// <summary>
        /// Starts the timers even when the array is null. Every container in the list is restarted,
        /// not only the new ones, and exceptions are logged and swallowed.
        /// </summary>
        public void AddCameras(ChannelContainer[] cameras)
        {
            try
            {
                StartTimers();
                if (cameras == null)
                {
                    return;
                }

                _cameras.AddRange(cameras);
                // Runs ChangeChannel on every container, so containers added earlier are detached
                // and attached again with their current size.
                StartAllCameras();

                _brirarel.UpdateCamerasWithDelay();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
                Console.WriteLine(e);
            }
        }

        public void AddCamera(ChannelContainer channel)
        {
            try
            {
                StartTimers();
                _cameras.Add(channel);
                StartAllCameras();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Replaces the whole list with this one container. Removing the handler before adding it
        /// keeps a single subscription when this is called repeatedly. No queues are attached here;
        /// StartArchive does that.
        /// </summary>
        public void AddArchiveCamera(ChannelContainer archiveChannelContainer)
        {
            try
            {
                _cameras.Clear();
                _cameras.Add(archiveChannelContainer);
                archiveChannelContainer.ArchiveTimeLine.UpdateBuonds -= ArchiveTimeLine_UpdateBuonds;
                archiveChannelContainer.ArchiveTimeLine.UpdateBuonds += ArchiveTimeLine_UpdateBuonds;
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Fetches fragments for the first container only, which in archive mode is the only one.
        /// Results go to that container's GotArciveFragments callback.
        /// </summary>
        private void ArchiveTimeLine_UpdateBuonds(object source, Controls.TimeLine.UpdateBoundsEventArgs args)
        {
            if (_cameras == null || _cameras.Count < 1)
            {
                return;
            }

            var camera = _cameras[0];
            _brirarel.GetArchiveFragments(camera.Description.Id, camera.GotArciveFragments, args.FromTime, args.ToTime);
        }

        /// <summary>
        /// Sets a window from two hours before the start to one hour after it. For example, a start
        /// of 10:00 gives 08:00 to 11:00. The list must hold at least one container, or the indexer
        /// throws.
        /// </summary>
        public void SetInitialArchiveBounds(DateTime startTime)
        {
            DateTime fromTime = startTime.AddHours(-2);
            DateTime toTime = startTime.AddHours(1);
            var camera = _cameras[0];
            camera.ArchiveTimeLine.SetBoundTimes(fromTime, toTime);
            camera.ArchiveTimeLine.SetCurrentTime(startTime);
            _brirarel.GetArchiveFragments(camera.Description.Id, camera.GotArciveFragments, fromTime, toTime);
        }

        public void StartArchive(
            DateTime startTime, double speed, bool isForward, bool oneFrameOnly)
        {
            // Throws unless the list holds exactly one container, so AddArchiveCamera must run
            // first.
            if (_cameras.Count < 1 || _cameras.Count > 1)
            {
                throw new Exception("More than one archive camera");
            }

            var channelContainer = _cameras[0];

            StartTimers();

            if (channelContainer.Description == null)
            {
                return;
            }

            // Detaches any stream the container was last attached to before the archive queue is
            // attached.
            RemoveSetPictureHandler(channelContainer);

            // Define the event that variable's of each child container will trigger
            channelContainer.MouseLeftButtonDown -= ChannelContainer_MouseLeftButtonDown;
            channelContainer.MouseLeftButtonDown += ChannelContainer_MouseLeftButtonDown;

            FrameChannel fc = _brirarel.GetFrameChannel(channelContainer.Description.Id);
            fc.AttachVideoArchiveQueue(
                channelContainer.Id,
                channelContainer.GetVideoQueue(),
                startTime,
                speed, isForward, oneFrameOnly,
                FindWidth(channelContainer), FindHeight(channelContainer), false, 0);
            // Sound is attached only in full-screen or archive mode, and only when both the global
            // and the per-channel sound switches are on.
            if (channelContainer.FullScreenMode || channelContainer.ArchiveMode)
            {
                if (ApplicationState.IsSoundOn && channelContainer.Description.IsSoundOn)
                {
                    fc.AttachSoundQueue(channelContainer.Id, channelContainer.GetSoundQueue());
                    channelContainer.PlaySound();
                }
            }

            _brirarel.UpdateCamerasWithDelay();
        }

        /// <summary>
        /// For each container, finds its slot number in the current grid type and pushes its
        /// current size to its frame channel. It then records the channel id in that slot.
        /// Containers without a description have their slot removed instead. The grid config is
        /// saved once after the loop.
        /// </summary>
        public void UpdateCahnnelsSizes()
        {
            foreach (var camera in _cameras)
            {
                int number = GridTypesHelper.GetNumber(ApplicationState.Grid1Config.GridType, camera);
                if (camera == null || camera.Description == null)
                {
                    ApplicationState.Grid1Config.GridsChannels[ApplicationState.Grid1Config.GridType].Remove(number);
                    continue;
                }

                int width = FindWidth(camera);
                int height = FindHeight(camera);
                _brirarel.GetFrameChannel(camera.Description.Id).UpdateVideoResolution(
                    camera.Id, width, height);

                ApplicationState.Grid1Config.GridsChannels[ApplicationState.Grid1Config.GridType][number] = camera.Description.Id;
            }
            _brirarel.UpdateCamerasWithDelay();
            ApplicationState.SaveGridConfig();
        }

        public void UpdateCahnnelsWithDelay()
        {
            // Calls made while the timer is running are ignored. A burst of calls therefore yields
            // one resize pass, about a second after the first call.
            if (!_delayedUpdateTimer.IsEnabled)
            {
                _delayedUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Walks up the logical parent chain until it finds an element with a laid-out width of at
        /// least 1. It returns that width truncated to int. For example, an unmeasured container
        /// (width 0) inside a cell of 320.6 gives 320. It returns 0 for null input or when no
        /// ancestor has a width.
        /// </summary>
        public static int FindWidth(FrameworkElement uc)
        {
            if (uc == null)
                return 0;
            try
            {
                var element = uc;
                while (element.ActualWidth < 1)
                {
                    element = element.Parent as FrameworkElement;
                    if (element == null)
                        return 0;
                }
                return (int)element.ActualWidth;
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
                return 0;
            }
        }

        /// <summary>
        /// Same walk as FindWidth but done separately, so the width and the height may come from
        /// different ancestors.
        /// </summary>
        public static int FindHeight(FrameworkElement uc)
        {
            if (uc == null)
                return 0;
            try
            {
                var element = uc;
                while (element.ActualHeight < 1)
                {
                    element = element.Parent as FrameworkElement;

                    if (element == null)
                        return 0;
                }
                return (int)element.ActualHeight;
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
                return 0;
            }
        }

        /// <summary>
        /// The try block wraps the whole loop, so an exception for one container skips the rest of
        /// the list.
        /// </summary>
        private void StartAllCameras()
        {
            try
            {
                foreach (var channelContainer in _cameras)
                {
                    // Define the event that variable's of each child container will trigger
                    channelContainer.ChangeChannelRequested -= ChannelContainer_ChangeChannelRequested;
                    // Removing before adding keeps one subscription per container across repeated
                    // starts. Containers without a description are still subscribed, so a channel
                    // can be chosen for them later.
                    channelContainer.ChangeChannelRequested += ChannelContainer_ChangeChannelRequested;

                    // Define the event that variable's of each child container will trigger
                    channelContainer.MouseLeftButtonDown -= ChannelContainer_MouseLeftButtonDown;
                    channelContainer.MouseLeftButtonDown += ChannelContainer_MouseLeftButtonDown;

                    if (channelContainer.Description == null)
                    {
                        continue;
                    }
                    ChangeChannel(channelContainer, channelContainer.Description);
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Handlers are removed and streams detached while the list still holds the containers.
        /// Clearing first would leave nothing to detach.
        /// </summary>
        public void ClearAndStopTimers()
        {
            ClearEventHandles();
            _cameras.Clear();
            StopTimers();
        }

        private void StopTimers()
        {
            try
            {
                if (_updatePicturesDispatcherTimer != null)
                {
                    _updatePicturesDispatcherTimer.Stop();
                    _updatePicturesDispatcherTimer.Tick -= UpdatePictures_Tick;
                }
                if (_updateStatTimer != null)
                {
                    _updateStatTimer.Stop();
                    _updateStatTimer.Tick -= UpdateStatTimer_Tick;
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Each timer's handler is removed before it is added, so repeated calls keep one
        /// subscription. Each timer is started only if it is not already running.
        /// </summary>
        private void StartTimers()
        {
            try
            {
                if (_updatePicturesDispatcherTimer == null)
                {
                    _updatePicturesDispatcherTimer = new DispatcherTimer();
                }
                _updatePicturesDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 2);
                _updatePicturesDispatcherTimer.Tick -= UpdatePictures_Tick;
                _updatePicturesDispatcherTimer.Tick += UpdatePictures_Tick;

                if (!_updatePicturesDispatcherTimer.IsEnabled)
                _updatePicturesDispatcherTimer.Start();

                if (_updateStatTimer == null)
                {
                    _updateStatTimer = new DispatcherTimer();
                }
                // The four-argument TimeSpan is days, hours, minutes and seconds, so this is 2
                // seconds. The picture timer above is 2 milliseconds.
                _updateStatTimer.Interval = new TimeSpan(0, 0, 0, 2);
                _updateStatTimer.Tick -= UpdateStatTimer_Tick;
                _updateStatTimer.Tick += UpdateStatTimer_Tick;
                if (!_updateStatTimer.IsEnabled)
                    _updateStatTimer.Start();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void UpdateStatTimer_Tick(object sender, EventArgs e)
        {
            _lastCamera = 0;
            if (_cameras == null)
                return;
            while (_lastCamera < _cameras.Count)
            {
                // A try block per container, so one failing UpdateStat does not skip the
                // containers after it.
                try
                {
                    _cameras[_lastCamera].UpdateStat();
                }
                catch (Exception ex)
                {
                    SLogger.LogException(ex);
                }
                _lastCamera += 1;
            }
            _lastCamera = 0;
        }

        /// <summary>
        ///     Updates the picture for a camera
        /// </summary>
        public void UpdatePictures_Tick(object o, EventArgs sender)
        {
            _lastCamera = 0;
            if (_cameras == null)
                return;
            while (_lastCamera < _cameras.Count)
            {
                // As in the stat tick, one failing container is logged and the loop moves on to
                // the next.
                try
                {
                    _cameras[_lastCamera].UpdatePicture();
                }
                catch (Exception e)
                {
                    SLogger.LogException(e);
                }
                _lastCamera += 1;
            }
            _lastCamera = 0;
        }

        /// <summary>
        ///     Changes the camera associated with a camera screen
        /// </summary>
        public void ChangeChannel(ChannelContainer cc, ChannelDescription chd)
        {
            if (cc == null)
                return;
            // Detaches the old stream before the new description is assigned. StartCamera then
            // reads the new description's Id, so chd must not be null.
            RemoveSetPictureHandler(cc);
            cc.Description = chd;
            StartCamera(cc);
            cc.StartAnimation();
        }

        /// <summary>
        ///     Restarts the stream of a camera screen
        /// </summary>
        private void RestartChannel(ChannelContainer cc)
        {
            if (cc == null)
                return;
            RemoveSetPictureHandler(cc);
            StartCamera(cc);
        }

        private void StartCamera(ChannelContainer cc)
        {
            int width = FindWidth(cc);
            int height = FindHeight(cc);
            FrameChannel fc = _brirarel.GetFrameChannel(cc.Description.Id);
            // The size comes from the container or its nearest laid-out ancestor. The boolean is
            // true in full-screen or archive mode, and the frame rate comes from ApplicationState.
            fc.AttachVideoQueue(
                cc.Id,
                cc.GetVideoQueue(),
                cc.GetEventQueue(), width, height, cc.FullScreenMode || cc.ArchiveMode, ApplicationState.FrameRate);
            if (cc.FullScreenMode || cc.ArchiveMode)
            {
                if (ApplicationState.IsSoundOn && cc.Description.IsSoundOn)
                {
                    fc.AttachSoundQueue(cc.Id, cc.GetSoundQueue());
                    cc.PlaySound();
                }
            }
        }

        private void RemoveSetPictureHandler(ChannelContainer cc)
        {
            StopCamera(cc);
        }

        /// <summary>
        /// Only detaches the streams. Descriptions and handlers stay, so RestartAllCameras can
        /// attach them again.
        /// </summary>
        public void PauseAllCameras()
        {
            foreach (var channelContainer in _cameras)
            {
                if (channelContainer.Description != null)
                {
                    StopCamera(channelContainer);
                }
            }
        }

        public void RestartAllCameras()
        {
            foreach (var channelContainer in _cameras)
            {
                if (channelContainer.Description != null)
                {
                    RestartChannel(channelContainer);
                }
            }
            _brirarel.UpdateCamerasWithDelay();
        }

        /// <summary>
        ///     Triggered each time a new camera is chosen for a screen on the user interface
        /// </summary>
        private void ChannelContainer_ChangeChannelRequested(
            object sender, ChannelContainer.ChangeChannelRequestedEventArgs args)
        {
            var channelContainer = sender as ChannelContainer;
            if (channelContainer == null)
            {
                return;
            }

            int number = GridTypesHelper.GetNumber(ApplicationState.Grid1Config.GridType, channelContainer);
            // An empty id means the user cleared the screen. Its stream is stopped and its grid
            // slot is removed.
            if (args.ChannelId == Guid.Empty)
            {
                // Camera is deselected
                StopAndRemoveChannel(channelContainer, number);
                return;
            }

            // New camera is selected
            ChannelDescription chd =
                _brirarel.ServerConfig.AvailableChannels.FirstOrDefault(c => c.Id == args.ChannelId);
            // An id no longer among the available channels leaves the screen as it is.
            if (chd == null)
                return;

            ChangeChannel(channelContainer, chd);
            
            // The slot map is saved and the cameras are updated straight away, not through the
            // delayed update.
            ApplicationState.Grid1Config.GridsChannels[ApplicationState.Grid1Config.GridType][number] = channelContainer.Description.Id;
            ApplicationState.SaveGridConfig();
            _brirarel.UpdateCameras();
        }

        /// <summary>
        /// The stream is stopped while the description is still set, and only then is the
        /// description cleared and the selection dropped.
        /// </summary>
        private void StopAndRemoveChannel(ChannelContainer cc, int number)
        {
            if (cc.Description != null)
            {
                StopCamera(cc);
            }
            cc.HidePicture();
            cc.Description = null;
            cc.Selected = false;
            _brirarel.UpdateCameras();
            ApplicationState.Grid1Config.GridsChannels[ApplicationState.Grid1Config.GridType].Remove(number);
            ApplicationState.SaveGridConfig();
        }

        /// <summary>
        /// Looks up the frame channel by LastChannelId rather than Description. An empty id returns
        /// without detaching anything.
        /// </summary>
        private void StopCamera(ChannelContainer cc)
        {
            if (cc == null || cc.LastChannelId == Guid.Empty)
            {
                return;
            }

            FrameChannel fc = _brirarel.GetFrameChannel(cc.LastChannelId);
            fc.FullDetachFromQueue(cc.Id);
        }

        /// <summary>
        ///     Toggles the selection of a camera screen
        /// </summary>
        private void ChannelContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only single presses toggle selection; a press with a click count of 2 or more
            // returns early.
            if (e.ClickCount >= 2)
                return;
            
            var channel = sender as ChannelContainer;
            if (channel == null)
                return;

            if (channel.FullScreenMode || channel.ArchiveMode || channel.PreviewMode)
            {
                return;
            }

            // Selection is exclusive: every container is cleared, then the clicked one is flipped
            // from its earlier state. Clicking the selected screen deselects all screens, and a
            // screen with no description cannot be selected.
            bool selected = channel.Selected;
            foreach (var channelContainer in _cameras)
            {
                channelContainer.Selected = false;
            }

            if (channel.Description != null)
                channel.Selected = !selected;

        }

        private void ClearEventHandles()
        {
            if (_cameras == null)
                return;
            foreach (var channelContainer in _cameras)
            {
                channelContainer.ChangeChannelRequested -= ChannelContainer_ChangeChannelRequested;
                channelContainer.MouseLeftButtonDown -= ChannelContainer_MouseLeftButtonDown;
                RemoveSetPictureHandler(channelContainer);
                // Besides removing handlers and detaching, each container is also told to stop.
                channelContainer.Stop();
            }
        }
    }
}
