/*
 * Builds a tree of sites and their channels from the server configuration and lets the user pick
 * one channel, showing a live preview in CcPreview. The public constructor stores the preselected
 * id and then loads the tree; each channel row is mapped to its ChannelDescription in
 * _tvItemToChannel, and expand, collapse and search all work from that map. Selecting a channel
 * row moves the preview to that channel and records its id in SelectedChannelId. Enter, a quick
 * second click or OK close the dialog as accepted, and closing stops the preview manager's timers.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CameraView.Brirarel;
using BrirarelLib.ConfigObjects;
using BrirarelLib.BrirarelManagerFiles;

#endregion

namespace CameraView.Controls.ChannelSelection
{
    public partial class SelectChannelWindow
    {
        #region Fields

        /// <summary>
        /// GetNameStackPanel uses this camera icon for channel rows and the building icon below for
        /// site rows.
        /// </summary>
        private static readonly Uri CameraImageUri = new Uri(@"/CameraView;component/Images/OtherIcons/camera.png",
                                                             UriKind.Relative);

        private static readonly Uri SecObjectImageUri = new Uri(@"/CameraView;component/Images/OtherIcons/building.png",
                                                                UriKind.Relative);

        /// <summary>
        /// Holds the preselected id until the tree loads, then each selected channel row's id; if
        /// no row matches, it keeps the value passed in.
        /// </summary>
        private Guid _selectedChannelId;

        /// <summary>
        /// Environment.TickCount of the last left-button release on any channel row, used to detect
        /// a double click.
        /// </summary>
        private int _lastClickTickCount;

        #endregion

        #region Properties and Events

        public Guid SelectedChannelId
        {
            get { return _selectedChannelId; }
        }

        protected readonly ChannelContainerManager CameraManager = new ChannelContainerManager();

        /// <summary>
        /// Only channel rows are keys; site rows are reached through the rows' parents.
        /// </summary>
        private readonly Dictionary<TreeViewItem, ChannelDescription> _tvItemToChannel =
            new Dictionary<TreeViewItem, ChannelDescription>();

        /// <summary>
        /// Wires the preview and the handlers but fills no tree; LoadChannelsTreeView must be
        /// called after _selectedChannelId is set.
        /// </summary>
        protected SelectChannelWindow()
        {
            InitializeComponent();
            CcPreview.PreviewMode = true;
            CcPreview.StopAnimation();
            CameraManager.AddCamera(CcPreview);
            Closing += SelectChannelWindow_OnClosing;
            OkButton.Click += OKButton_Click;
            CancelButton.Click += CancelButton_Click;
            ExpandAllButton.Click += ExpandAllButton_Click;
            CollapseAllButton.Click += CollapseAllButton_Click;
            SearchTextBox.TextChanged += TextBox_OnTextChanged;
        }

        private void CollapseAllButton_Click(object sender, EventArgs e)
        {
            CollapseAll();
        }

        /// <summary>
        /// AddTreeViewItem keeps a site only when some channel row ends up under it, so walking the
        /// parents of every channel row reaches every site row.
        /// </summary>
        protected void CollapseAll()
        {
            foreach (var treeViewItem in _tvItemToChannel.Keys)
            {
                CollapseTreeItem(treeViewItem);
            }
        }

        private void ExpandAllButton_Click(object sender, EventArgs e)
        {
            ExpandAll();
        }

        protected void ExpandAll()
        {
            foreach (var treeViewItem in _tvItemToChannel.Keys)
            {
                ExpandTreeItem(treeViewItem);
            }
        }

        /// <summary>
        /// The id must be stored before loading, because SetChannelChildItem compares each row with
        /// it.
        /// </summary>
        public SelectChannelWindow(Guid channelId)
            : this()
        {
            _selectedChannelId = channelId;
            LoadChannelsTreeView();
        }

        #endregion

        #region Methods

        /// <summary>
        /// TvRoot's own header is set only if it is a HeaderedItemsControl; the root's children
        /// become the top rows.
        /// </summary>
        protected void LoadChannelsTreeView()
        {
            var rootObject = ApplicationState.Brirarel.ServerConfig.RootSecObject;
            AddTreeViewItem(rootObject, TvRoot);
            TvRoot.Focus();
        }

        /// <summary>
        /// Returns true only if at least one row stays under item. For example, a site whose only
        /// child site has no channels, and which has no channels of its own, gets false back, so
        /// its caller removes it as well.
        /// </summary>
        private bool AddTreeViewItem(XmlSecObjectInfo secObject, ItemsControl item)
        {
            if (secObject.ChildChannels.Count + secObject.ChildSecObjects.Count < 1) return false;

            var headeredItem = item as HeaderedItemsControl;
            if (headeredItem != null) SetSecObjectHeader(headeredItem, secObject);

            var added = false;
            foreach (var xmlSecObjectInfo in secObject.ChildSecObjects)
            {
                var childItem = new TreeViewItem();
                // The site is in the tree before its rows are added, so a preselected channel
                // deeper down can reveal every site above it; a site that adds nothing leaves again.
                item.Items.Add(childItem);
                if (AddTreeViewItem(xmlSecObjectInfo, childItem))
                {
                    childItem.KeyDown += secObjectItem_KeyDown;
                    added = true;
                }
                else
                    item.Items.Remove(childItem);
            }
            foreach (var guid in secObject.ChildChannels)
            {
                var childItem = new TreeViewItem();
                childItem.MouseLeftButtonUp += channelItem_MouseLeftButtonUp;
                childItem.KeyUp += channelItem_KeyUp;
                childItem.Selected += channelItem_Selected;
                // Copies the loop variable so the lambda captures this iteration's value.
                Guid id = guid;
                var channel =
                    ApplicationState.Brirarel.ServerConfig.AvailableChannels.FirstOrDefault(
                        c => c.Id == id);
                // A channel id missing from AvailableChannels is skipped, and its row with its
                // handlers is dropped.
                if (channel != null)
                {
                    // The row is added to the tree and the map before the header is set, so
                    // selecting it can find its parents and start the preview when the selected
                    // channel is being revealed.
                    item.Items.Add(childItem);
                    _tvItemToChannel[childItem] = channel;
                    SetChannelChildItem(channel, childItem);
                    added = true;
                }
            }
            return added;
        }

        protected virtual void SetSecObjectHeader(HeaderedItemsControl headeredItem, XmlSecObjectInfo secObject)
        {
            headeredItem.Header = GetNameStackPanel(secObject.Name, false);
        }

        /// <summary>
        /// Setting IsSelected raises Selected, so the preselected row starts the preview at load
        /// time; ExpandTreeItem then opens every site above it.
        /// </summary>
        protected virtual void SetChannelChildItem(ChannelDescription channel, TreeViewItem channelChildItem)
        {
            channelChildItem.Header = GetNameStackPanel(channel.Name);
            if (channel.Id == _selectedChannelId)
            {
                channelChildItem.IsSelected = true;
                ExpandTreeItem(channelChildItem);
            }
        }

        protected void ExpandTreeItem(TreeViewItem channelChildItem)
        {
            foreach (var parent in GetItemsParents(channelChildItem))
            {
                parent.IsExpanded = true;
            }
        }

        protected void CollapseTreeItem(TreeViewItem channelChildItem)
        {
            foreach (var parent in GetItemsParents(channelChildItem))
            {
                parent.IsExpanded = false;
            }
        }

        /// <summary>
        /// Yields the nearest parent first and stops at the first parent that is not a
        /// TreeViewItem, such as TvRoot; the item itself is not included.
        /// </summary>
        protected IEnumerable<TreeViewItem> GetItemsParents(TreeViewItem channelTvItem)
        {
            TreeViewItem parent = channelTvItem.Parent as TreeViewItem;
            while (parent != null)
            {
                yield return parent;
                parent = parent.Parent as TreeViewItem;
            }
            yield break;
        }

        private void channelItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) DialogResult = true;
        }

        private void secObjectItem_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown bubbles from nested rows up through every enclosing site, so the IsSelected
            // check lets only the focused site toggle.
            if (e.Key != Key.Enter && e.Key != Key.Space) return;
            var tvItem = sender as TreeViewItem;
            if (tvItem != null && tvItem.IsSelected)
                tvItem.IsExpanded = !tvItem.IsExpanded;
        }

        private void channelItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Two releases within 300 ms on any channel rows accept the dialog, e.g. a previous
            // click at 10000 and this one at 10250 gives 250. The int subtraction still gives the
            // right gap when TickCount wraps.
            if (Environment.TickCount - _lastClickTickCount < 300)
                DialogResult = true;
            _lastClickTickCount = Environment.TickCount;
        }

        private void channelItem_Selected(object sender, RoutedEventArgs e)
        {
            // Once a result is set, later selection changes leave the preview alone.
            if (DialogResult != null) return;
            var tvItem = sender as TreeViewItem;
            var brirarel = ApplicationState.Brirarel;
            if (tvItem == null || brirarel == null || !_tvItemToChannel.ContainsKey(tvItem)) return;
            // Detaches the preview from the frame queue of the channel it showed before switching
            // it to the new one.
            if (CcPreview.Description != null)
                brirarel.GetFrameChannel(CcPreview.Description.Id).FullDetachFromQueue(CcPreview.Id);
            _selectedChannelId = _tvItemToChannel[tvItem].Id;
            CcPreview.Description = _tvItemToChannel[tvItem];
            CameraManager.ChangeChannel(CcPreview, CcPreview.Description);
            CcPreview.EnablePreviewView();
            brirarel.UpdateCamerasWithDelay();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected void SelectChannelWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Runs however the window closes, whether by OK, Cancel, Enter, a double click or the
            // title bar.
            CameraManager.ClearAndStopTimers();
        }

        /// <summary>
        /// Builds a row header: a 15 by 15 icon followed by the name with a 5 pixel left gap.
        /// </summary>
        protected static StackPanel GetNameStackPanel(string name, bool isChannel = true)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var bitmapImage = new BitmapImage(isChannel ? CameraImageUri : SecObjectImageUri);
            var image = new Image
            {
                Source = bitmapImage,
                Stretch = Stretch.Fill,
                Width = 15.0,
                Height = 15.0
            };
            var textBlock = new TextBlock { Text = name, Margin = new Thickness(5.0, 0.0, 0.0, 0.0) };
            panel.Children.Add(image);
            panel.Children.Add(textBlock);
            return panel;
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Lazy, so the tree is walked again by each loop below.
            var itemChildren = GetAllItemChildren();
            // Empty text, or the watermark on display, means no filter: every row is shown and
            // expansion is left as it is.
            if (String.IsNullOrEmpty(SearchTextBox.Text) ||
                (SearchTextBox.DisplayWatermark && SearchTextBox.Text == SearchTextBox.Watermark))
            {
                foreach (var treeViewItem in itemChildren)
                {
                    treeViewItem.Visibility = Visibility.Visible;
                }
                return;
            }
            // Case-insensitive substring match on channel names only, so "gate" matches "Back Gate
            // 2"; site names are never matched.
            var filtredTis = _tvItemToChannel.Where(ti => ti.Value.Name.ToLower().Contains(SearchTextBox.Text.ToLower()));
            // Hides every row first, then shows each match and expands and shows all of its parent
            // sites.
            foreach (var treeViewItem in itemChildren)
            {
                treeViewItem.Visibility = Visibility.Collapsed;
            }
            foreach (var childer in filtredTis)
            {
                TreeViewItem treeViewItem = childer.Key;
                treeViewItem.Visibility = Visibility.Visible;
                foreach (var tvip in GetItemsParents(treeViewItem))
                {
                    tvip.Visibility = Visibility.Visible;
                    tvip.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Depth-first walk with an explicit stack, so rows come out in reverse order within each
        /// level; it follows Items and so also reaches rows in collapsed sites.
        /// </summary>
        private IEnumerable<TreeViewItem> GetAllItemChildren()
        {
            var stack = new Stack<TreeViewItem>();
            foreach (var item in TvRoot.Items)
            {
                var childItem = item as TreeViewItem;
                if (childItem != null)
                    stack.Push(childItem);
            }
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;
                foreach (var item in current.Items)
                {
                    var childItem = item as TreeViewItem;
                    if (childItem != null)
                        stack.Push(childItem);
                }
            }
        }

        #endregion
    }
}
