/*
 * Builds the multi-camera page as a grid of channel slots and rebuilds it when the grid type or
 * the channel selection changes. The constructor loads the saved grid type, then Init picks that
 * type if it is allowed by default and otherwise GridType24. LoadGridFromConfig turns the type
 * into a slot-to-channel map, and LoadGrid puts one ChannelContainer in each slot of a new
 * DynamicGrid. The ChannelContainerManager is created only on the first LayoutUpdated after
 * LoadGrid. Every rebuild first runs ClearGrid, which detaches handlers and stops the manager's
 * timers. Full-screen and archive requests pause all cameras, and leaving full screen restarts
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CameraView.Controls;
using CameraView.Controls.ChannelSelection;
using CameraView.Grids;
using BrirarelLib.ConfigObjects;
using BrirarelLib.Utils;

namespace CameraView.Brirarel
{
    public partial class MultyPictureDisplay
    {
        /// <summary>
        /// Indexed by slot number, and its length equals the capacity of the current grid type.
        /// LoadGrid replaces the whole array on each load.
        /// </summary>
        private ChannelContainer[] _cameras;
        private DynamicGrid _grid;

        /// <summary>
        /// Stays null until the first layout pass after LoadGrid. After ClearGrid it still points
        /// to the stopped manager until the next layout pass replaces it.
        /// </summary>
        private ChannelContainerManager _camerasManager;

        /// <summary>
        /// Read once in Init. LoadGrid uses it to resolve the Guids in the slot map back to channel
        /// descriptions.
        /// </summary>
        private List<ChannelDescription> _avaliableChannels;

        public MultyPictureDisplay()
        {
            InitializeComponent();
            // Must come before Init, because Init reads Grid1Config.GridType.
            ApplicationState.LoadGridType();
            Init();
        }

        private void Init()
        {
            try
            {
                _avaliableChannels = ApplicationState.Brirarel.ServerConfig.AvailableChannels;

                // A saved type outside the allowed-by-default list is not rejected; the grid falls
                // back to GridType24.
                var gridType = GridTypesHelper.GridTypesAllowedByDefault.Contains(ApplicationState.Grid1Config.GridType)
                    ? ApplicationState.Grid1Config.GridType
                    : GridTypes.GridType24;

                LoadGridFromConfig(gridType);
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Fires after the user rearranges slots in the grid; the manager refreshes its channels
        /// with a delay.
        /// </summary>
        private void _grid_Rearranged(object sender, EventArgs e)
        {
            _camerasManager.UpdateCahnnelsWithDelay();
        }

        private void ClearGrid()
        {
            try
            {
                // -1 means no selection, and LoadGrid marks a container only when the value is 0
                // or more. Resetting it keeps an old index from being applied to a grid of a
                // different size.
                ApplicationState.SelectedChannelNumber = -1;

                if (_grid != null)
                {
                    _grid.ClearChildren();
                    _grid.Rearranged -= _grid_Rearranged;
                }

                if (_camerasManager != null)
                {
                    _camerasManager.ClearAndStopTimers();
                }

                // Clearing the delegates stops the discarded containers from calling back into
                // this page.
                foreach (var cc in _cameras)
                {
                    cc.FullScreenRequested = null;
                    cc.ArchiveRequested = null;
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void GridButton_GridSelected(object sender, GridSelectedEventAgrs args)
        {
            try
            {
                // Choosing the current type again rebuilds nothing and saves nothing.
                if (_grid.GridType == args.GridType)
                {
                    return;
                }

                // Runs before the new type is saved and loaded, so the old grid's handler and
                // timers are released before _grid is replaced.
                ClearGrid();

                ApplicationState.Grid1Config.GridType = args.GridType;
                ApplicationState.SaveGridConfig();

                LoadGridFromConfig(args.GridType);
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void LoadGridFromConfig(GridTypes gridType)
        {
            try
            {
                // On first load this is a default map; on later loads it is the map saved for this
                // grid type.
                var gridchannels = LoadChannelsFromConfig(gridType, _avaliableChannels);

                LoadGrid(gridType, gridchannels);
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void LoadGrid(GridTypes gridType, Dictionary<int, Guid> gridchannels)
        {
            _cameras = new ChannelContainer[gridType.TypeCapacity()];

            // The map is saved right away, so a first-load default becomes the saved map for later
            // loads.
            ApplicationState.Grid1Config.GridsChannels[gridType] = gridchannels;
            ApplicationState.SaveGridConfig();

            _grid = new DynamicGrid(gridType);
            _grid.Rearranged += _grid_Rearranged;

            for (var i = 0; i < _cameras.Length; i++)
            {
                _cameras[i] = new ChannelContainer();
                _grid.AddChild(_cameras[i], i);

                _cameras[i].FullScreenRequested = cc_FullScreenRequested;
                _cameras[i].ArchiveRequested = cc_ArchiveRequested;

                // A slot with no mapped channel keeps no Description and has its animation
                // stopped.
                if (!gridchannels.ContainsKey(i))
                {
                    _cameras[i].StopAnimation();
                    continue;
                }

                var channel = gridchannels[i];

                // A saved Guid that is no longer in the available list leaves Description null.
                // The slot then shows as empty.
                var descr = _avaliableChannels.FirstOrDefault(c => c.Id == channel);
                _cameras[i].Description = descr;

                if (descr == null)
                {
                    _cameras[i].StopAnimation();
                }
            }

            // The index must be lower than the new capacity. ClearGrid resets it to -1 before each
            // rebuild.
            if (ApplicationState.SelectedChannelNumber >= 0)
            {
                _cameras[ApplicationState.SelectedChannelNumber].Selected = true;
            }

            LayoutRoot.Children.Clear();
            // The handler removes itself after its first run, so the manager is built only once
            // per load and only after layout.
            LayoutRoot.LayoutUpdated += LayoutRoot_LayoutUpdated;

            LayoutRoot.Children.Add(_grid);
        }

        private Dictionary<int, Guid> LoadChannelsFromConfig(GridTypes gridType, List<ChannelDescription> availableChannels)
        {
            var capacity = gridType.TypeCapacity();
            var gridchannels = new Dictionary<int, Guid>();

            if (ApplicationState.FirstTimeLoad)
            {
                // Takes the first min(3, capacity) channels, also limited by how many channels
                // exist. Example: capacity 24 with 5 channels fills slots 0, 1 and 2; capacity 1
                // fills only slot 0.
                for (var i = 0; i < (capacity > 3 ? 3 : capacity) && i < availableChannels.Count; i++)
                {
                    gridchannels[i] = availableChannels[i].Id;
                }
            }
            else
            {
                gridchannels = ApplicationState.Grid1Config.GridsChannels[gridType];
            }
            return gridchannels;
        }

        private void LayoutRoot_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                _camerasManager = new ChannelContainerManager();
                _camerasManager.AddCameras(_cameras);
                // Runs after the containers have gone through layout, so their positions are
                // computed from their arranged sizes.
                _grid.UpdatePositions();
                LayoutRoot.LayoutUpdated -= LayoutRoot_LayoutUpdated;
            }
            catch (Exception exc)
            {
                SLogger.LogException(exc);
            }
        }

        private void cc_ArchiveRequested(object sender, EventArgs args)
        {
            try
            {
                var cc = sender as ChannelContainer;
                if (cc == null)
                {
                    return;
                }

                FullScreenDisplay.Show();
                // Archive playback starts one minute before the current UTC time.
                FullScreenDisplay.StartArchiveFromMultiPicture(cc, DateTime.UtcNow.AddMinutes(-1), 1, true);
                // Live cameras stay paused while the full-screen view plays;
                // FullScreenDisplay_OnExitFullscreen resumes them.
                _camerasManager.PauseAllCameras();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void cc_FullScreenRequested(object sender, EventArgs args)
        {
            try
            {
                var cc = sender as ChannelContainer;
                if (cc == null)
                {
                    return;
                }

                FullScreenDisplay.Show();
                FullScreenDisplay.StartVideo(cc);
                _camerasManager.PauseAllCameras();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void CommandButtonsPanel_OnSettingsClicked(object sender, EventArgs e)
        {
            try
            {
                new SettingsControl().Show();
            }
            catch (Exception exc)
            {
                SLogger.LogException(exc);
            }
        }

        private void FullScreenDisplay_OnExitFullscreen(object sender, EventArgs e)
        {
            _camerasManager.RestartAllCameras();
        }

        private void CommandButtonsPanel_OnSelectChannelsRequested(object sender, EventArgs e)
        {
            // Passes the Ids of the channels shown now; empty slots are skipped.
            var wnd = new SelectMultiChannelWindow(_cameras.Where(c => c.Description != null).Select(c => c.Description.Id).ToList());
            wnd.Closed += wnd_Closed;
            wnd.Show();
        }

        private void wnd_Closed(object sender, EventArgs e)
        {
            var wnd = sender as SelectMultiChannelWindow;
            if (wnd == null)
            {
                return;
            }

            // DialogResult is a nullable bool, so only an explicit true applies the selection.
            if (wnd.DialogResult != true)
            {
                return;
            }

            // ClearGrid does not null _grid, so _grid.GridType can still be read below as the
            // current type.
            ClearGrid();

            var selectedChannels = wnd.GetSelectedChannels().ToList();

            var gridType = wnd.IsAutoSelectGridEnabled() ? GridTypesHelper.GetGridTypeByChannelNum(selectedChannels.Count, null) : _grid.GridType;

            var capacity = gridType.TypeCapacity();
            var gridchannels = new Dictionary<int, Guid>();
            // Selections beyond capacity are dropped. Example: 30 channels chosen for a fixed
            // 24-slot grid fill slots 0 to 23.
            for (var i = 0; i < selectedChannels.Count && i < capacity; i++)
            {
                gridchannels[i] = selectedChannels[i];
            }

            // LoadGrid saves the grid config, which also persists this new type.
            ApplicationState.Grid1Config.GridType = gridType;
            LoadGrid(gridType, gridchannels);
        }
    }
}
