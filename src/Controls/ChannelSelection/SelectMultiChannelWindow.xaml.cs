/*
 * Builds a channel picker in which each channel row and each group row carries a checkbox, and
 * returns the ids of the checked channels. Group boxes are tri-state summaries of their direct
 * child channels: checking a group pushes its state down to its direct children, and toggling a
 * channel or group recomputes the groups directly above it. Every programmatic change goes through
 * SetCheBoxState, which detaches the change handler first so one update does not set off another.
 * The base window builds the tree and calls the two overridden header hooks, and both of them read
 * the initial selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrirarelLib.ConfigObjects;
using CameraView.Localization;

namespace CameraView.Controls.ChannelSelection {
	/// <summary>
	/// Checkbox that carries the group object it stands for, so handlers can reach that group's
	/// child channels and subgroups from the sender.
	/// </summary>
	public class SecObjectCheckBox : CheckBox {
		public XmlSecObjectInfo SecObject { get; private set; }

		public SecObjectCheckBox(XmlSecObjectInfo secObject) {
			SecObject = secObject;
		}
	}

	public class SelectMultiChannelWindow : SelectChannelWindow {
		/// <summary>
		/// Ids checked when the window opens; the tree-building hooks read it to set the first
		/// checked states and to choose which items to expand.
		/// </summary>
		private readonly List<Guid> _initiallySelectedChannels;
		private readonly List<ChannelCheckBox> _channelsList = new List<ChannelCheckBox>();
		private readonly List<SecObjectCheckBox> _secObjectsCbList = new List<SecObjectCheckBox>();

		public SelectMultiChannelWindow(List<Guid> channelIds) {
			// Must be assigned before LoadChannelsTreeView, because the header hooks it triggers
			// read this list.
			_initiallySelectedChannels = channelIds;
			LoadChannelsTreeView();
			Title = Localization.Localization.SelectChannelsText;
			AutoSelectGridCb.Visibility = Visibility.Visible;

			SelectAllButton.Visibility = Visibility.Visible;
			ClearAllSelectionButton.Visibility = Visibility.Visible;

			SelectAllButton.Click += SelectAllButton_Click;
			ClearAllSelectionButton.Click += ClearAllSelectionButton_Click;
		}

		private void ClearAllSelectionButton_Click(object sender, EventArgs e) {
			// Each assignment fires the Checked or Unchecked handlers, so group boxes refresh
			// through the normal cascade.
			foreach(var channel in _channelsList) {
				channel.IsChecked = false;
			}

			foreach(var secObject in _secObjectsCbList) {
				secObject.IsChecked = false;
			}

			CollapseAll();
		}

		private void SelectAllButton_Click(object sender, EventArgs e) {
			foreach(var channel in _channelsList) {
				channel.IsChecked = true;
			}

			foreach(var secObject in _secObjectsCbList) {
				secObject.IsChecked = true;
			}

			ExpandAll();
		}

		public List<Guid> GetSelectedChannels() {
			// Only boxes that are definitely checked count; an indeterminate or unchecked channel
			// is left out.
			return _channelsList.Where(c => c.IsChecked == true).Select(c => c.Channel.Id).ToList();
		}

		protected object GetChildItemHeaderFromChannel(ChannelDescription channel) {
			var headeredControl = new StackPanel {Orientation = Orientation.Horizontal};

			var channelChBox = new ChannelCheckBox(channel) { IsChecked = _initiallySelectedChannels.Contains(channel.Id) };
			headeredControl.Children.Add(channelChBox);
			headeredControl.Children.Add(GetNameStackPanel(channel.Name, true));

			channelChBox.Checked += channelChBox_CheckedChanged;
			channelChBox.Unchecked += channelChBox_CheckedChanged;

			// Registering the box lets bulk actions, selection queries and group cascades find it
			// later.
			_channelsList.Add(channelChBox);
			return headeredControl;
		}

		private void channelChBox_CheckedChanged(object sender, RoutedEventArgs e) {
			var channelCb = sender as ChannelCheckBox;
			if(channelCb == null) {
				return;
			}

			// Finds every group that lists this channel as a direct child and recomputes its
			// tri-state box from the current selection.
			var parentSecObjects = _secObjectsCbList.Where(cb => cb.SecObject.GetChildChannels().Contains(channelCb.Channel.Id));

			foreach(var cb in parentSecObjects) {
				SetSecObjectCheckBoxState(cb, GetSelectedChannels());
			}
		}

		protected override void SetChannelChildItem(ChannelDescription channel, TreeViewItem channelChildItem) {
			channelChildItem.Header = GetChildItemHeaderFromChannel(channel);

			if(_initiallySelectedChannels.Contains(channel.Id)) {
				// Expands the item so preselected channels are visible when the window opens.
				ExpandTreeItem(channelChildItem);
			}
		}

		protected override void SetSecObjectHeader(HeaderedItemsControl headeredItem, XmlSecObjectInfo secObject) {
			var stackPanel = new StackPanel {Orientation = Orientation.Horizontal};
			var secObjectCb = new SecObjectCheckBox(secObject);
			stackPanel.Children.Add(secObjectCb);
			stackPanel.Children.Add(GetNameStackPanel(secObject.Name, false));
			// This first state call also attaches secObjectChBox_CheckedChanged, because
			// SetCheBoxState re-adds the handler after setting the value.
			SetSecObjectCheckBoxState(secObjectCb, _initiallySelectedChannels);

			_secObjectsCbList.Add(secObjectCb);
			headeredItem.Header = stackPanel;
		}

		private void SetSecObjectCheckBoxState(SecObjectCheckBox chBox, List<Guid> selectedChannels) {
			var secObject = chBox.SecObject;
			// Example: children A and B with only A selected gives Any true and All false, so the
			// state is null (indeterminate); a group with no child channels has All true and ends
			// up checked.
			var isAllChildChannelChecked = secObject.GetChildChannels().All(selectedChannels.Contains);
			var isAnyChildChannelChecked = secObject.GetChildChannels().Any(selectedChannels.Contains);
			bool? state = false;

			if(isAnyChildChannelChecked) {
				state = null;
			}

			if(isAllChildChannelChecked) {
				state = true;
			}

			SetCheBoxState(chBox, secObjectChBox_CheckedChanged, state);
		}

		private void secObjectChBox_CheckedChanged(object sender, RoutedEventArgs e) {
			var senderObject = sender as SecObjectCheckBox;

			if(senderObject == null) {
				return;
			}

			// The sender's state is copied to its direct child channels with their handlers
			// detached, so channel-to-group refreshes do not run per channel.
			foreach(var channel in senderObject.SecObject.GetChildChannels()) {
				var channelCb = _channelsList.FirstOrDefault(c => c.Channel.Id == channel);

				if(channelCb != null) {
					SetCheBoxState(channelCb, channelChBox_CheckedChanged, senderObject.IsChecked);
				}
			}

			foreach(var xmlSecObjectInfo in senderObject.SecObject.GetChildSecObjects()) {
				var secObjectCb = _secObjectsCbList.FirstOrDefault(cb => cb.SecObject.Id == xmlSecObjectInfo.Id);

				// A subgroup with no checkbox is passed over; the others and the parent refresh
				// below still run.
				if(secObjectCb == null) {
					continue;
				}

				SetCheBoxState(secObjectCb, secObjectChBox_CheckedChanged, senderObject.IsChecked);
			}

			// After the push-down, each group that holds the sender as a direct subgroup is
			// recomputed; the refresh is silent, so it goes no higher than one level.
			foreach(var secObjectCb in _secObjectsCbList) {
				if(secObjectCb.SecObject.GetChildSecObjects().Select(so => so.Id).Contains(senderObject.SecObject.Id)) {
					SetSecObjectCheckBoxState(secObjectCb, GetSelectedChannels());
				}
			}
		}

		/// <summary>
		/// Detaching before the assignment and reattaching after keeps this change from invoking
		/// the handler; removing a handler that was never attached does nothing.
		/// </summary>
		private void SetCheBoxState(CheckBox cb, RoutedEventHandler eventHandler, bool? state) {
			cb.Checked -= eventHandler;
			cb.Unchecked -= eventHandler;
			cb.IsChecked = state;
			cb.Checked += eventHandler;
			cb.Unchecked += eventHandler;
		}

		public bool IsAutoSelectGridEnabled() {
			return AutoSelectGridCb.IsChecked == true;
		}
	}
}
