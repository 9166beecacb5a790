/*
 * Code-behind for the conversation list. Clicking a conversation element makes it the bound inbox
 * view model's selected conversation. Each Refreshed event from that view model scrolls the list
 * back to the top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for ConversationListView.xaml
/// </summary>
public partial class ConversationListView : UserControl
{
    private InboxViewModel _viewModel;

    public ConversationListView()
    {
        InitializeComponent();
    }

    private void ConversationGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var conversationGrid = (FrameworkElement)sender;
        // The element's DataContext must be a conversation view model. _viewModel must already be
        // set by a DataContext change.
        _viewModel.SelectedConversation = (IConversationViewModel)conversationGrid.DataContext;
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A DataContext of any other type makes this cast throw. A null DataContext passes and
        // skips the subscription.
        _viewModel = (InboxViewModel)((UserControl)sender).DataContext;
        if (_viewModel != null)
            _viewModel.Refreshed += ViewModel_Refreshed;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Detaches the handler on unload.
        if (_viewModel != null)
            _viewModel.Refreshed -= ViewModel_Refreshed;
    }

    private void ViewModel_Refreshed(object sender, EventArgs e)
    {
        ConversationListScrollViewer.ScrollToTop();
    }
}
