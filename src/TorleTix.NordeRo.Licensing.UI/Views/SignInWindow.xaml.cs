/*
 * Modal window bound to a SignInViewModel. It closes with a true dialog result when SignedIn fires
 * and refuses to close while a request is pending. On close it detaches the handler and the data
 * context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TorleTix.NordeRo.Licensing.UI.ViewModels;

namespace TorleTix.NordeRo.Licensing.UI.Views;

/// <summary>Modal window that hosts the sign-in form.</summary>
internal partial class SignInWindow : Window
{
    private readonly SignInViewModel _viewModel;

    internal SignInWindow(SignInViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.SignedIn += OnSignedIn;
    }

    private void OnSignedIn(object? sender, EventArgs e)
    {
        // Setting DialogResult closes a window shown with ShowDialog.
        DialogResult = true;
    }

    private void OnTitleBarMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (_viewModel.IsBusy)
        {
            // Closing is blocked until the pending sign-in finishes.
            e.Cancel = true;
        }

        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Detaching stops the view model from keeping this window alive.
        _viewModel.SignedIn -= OnSignedIn;
        DataContext = null;
        base.OnClosed(e);
    }
}
