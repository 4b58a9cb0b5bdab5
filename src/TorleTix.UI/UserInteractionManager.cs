/*
 * Static helpers that place errors, messages, generic dialogs, yes/no confirmations and arbitrary
 * user controls in windows and show them. Each helper has an overload that builds its own window
 * through WindowBuilderFactory and one that takes a caller's WindowBuilder, which is used as
 * given; the self-built message and dialog windows are made non-resizable. Message and dialog
 * content goes into a MinimalWindow with its top bar hidden, and plain user controls go into a
 * SoapWindow. Show* variants return at once, while *Dialog variants block on ShowDialog and turn
 * the chosen action into a nullable bool.
 */
using System;
using System.Windows.Controls;
using TorleTix.UI.Common.Args.Dialog;
using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Common.Events.RoutedEvents;
using TorleTix.UI.Common.Shared;
using TorleTix.UI.Helpers.Factories;
using TorleTix.UI.Helpers.WindowBuilders;
using TorleTix.UI.Helpers.WindowBuilders.Factories;
using TorleTix.UI.Themes.Controls;

namespace TorleTix.UI;

/// <summary>
/// Controls common user interactions like Messages and Dialogs.
/// </summary>
public static class UserInteractionManager
{
    #region Messages
    /// <summary>
    /// Shows the exception modelessly and returns at once; Topmost keeps the window above the
    /// application's other windows.
    /// </summary>
    public static void ShowError(Exception e)
    {
        var exceptionWindow = new ExceptionWindow(e)
        {
            Topmost = true
        };

        exceptionWindow.Show();
    }

    /// <summary>
    /// Shows an error in a <see cref="ExceptionWindow"/> and waits for the window to be closed and then continues.
    /// </summary>
    public static void ShowErrorDialog(Exception e)
    {
        var exceptionWindow = new ExceptionWindow(e)
        {
            Topmost = true
        };

        // Blocks the caller until the exception window is closed.
        exceptionWindow.ShowDialog();
    }

    public static void ShowMessage(string message) =>
        ShowMessage(new MessageArgs { Text = message });

    public static void ShowMessage(string message, WindowBuilder builder) =>
        ShowMessage(new MessageArgs { Text = message }, builder);

    /// <summary>
    /// Builds an Ok-only dialog around the content that MessageFactory makes from args and shows it
    /// modelessly, so nothing is reported back to the caller.
    /// </summary>
    public static void ShowMessage(MessageArgs args)
    {
        var dialog = new Dialog
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Ok,
            Margin = Constants.MarginConstants.Normal
        };

        var window = WindowBuilderFactory.Create()
            .SetContent(dialog)
            .SetResizeMode(System.Windows.ResizeMode.NoResize)
            .Build<MinimalWindow>();

        window.IsHideTopBar = true;
        // Any action selected in the dialog closes the window, because this modeless form collects
        // no result.
        dialog.ActionSelected += (_, _) => window.Close();
        window.Show();
    }

    public static void ShowMessage(MessageArgs args, WindowBuilder builder)
    {
        var dialog = new Dialog
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Ok,
            Margin = Constants.MarginConstants.Normal
        };

        // Unlike the factory overload, no ResizeMode is set here, so resizing follows whatever the
        // supplied builder already carries.
        var window = builder.SetContent(dialog)
                            .Build<MinimalWindow>();

        window.IsHideTopBar = true;
        dialog.ActionSelected += (_, _) => window.Close();
        window.Show();
    }

    public static bool? ShowMessageDialog(string message) =>
        ShowMessageDialog(new MessageArgs { Text = message });

    public static bool? ShowMessageDialog(string message, WindowBuilder builder) =>
        ShowMessageDialog(new MessageArgs { Text = message }, builder);

    public static bool? ShowMessageDialog(MessageArgs args)
    {
        var dialog = new Dialog
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Ok,
            ButtonsHorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = Constants.MarginConstants.Normal
        };

        var window = WindowBuilderFactory.Create()
                                         .SetContent(dialog)
                                         .SetResizeMode(System.Windows.ResizeMode.NoResize)
                                         .Build<MinimalWindow>();

        window.IsHideTopBar = true;
        dialog.ActionSelected += (_, e) =>
        {
            // True only for Ok. ShowDialog returns this value, or null if the window closes
            // without an action being selected.
            window.DialogResult = e.Action == ActionType.Ok;
            window.Close();
        };

        return window.ShowDialog();
    }

    public static bool? ShowMessageDialog(MessageArgs args, WindowBuilder builder)
    {
        var dialog = new Dialog
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Ok,
            ButtonsHorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = Constants.MarginConstants.Normal
        };

        var window = builder.SetContent(dialog)
                            .Build<MinimalWindow>();

        window.IsHideTopBar = true;
        dialog.ActionSelected += (_, e) =>
        {
            window.DialogResult = e.Action == ActionType.Ok;
            window.Close();
        };

        return window.ShowDialog();
    }

    /// <summary>
    /// Uses a fresh non-resizable builder, the same as the message overloads do.
    /// </summary>
    public static bool? ShowDialog(DialogArgs args) =>
        ShowDialog(args, WindowBuilderFactory.Create()
                                             .SetResizeMode(System.Windows.ResizeMode.NoResize));

    public static bool? ShowDialog(DialogArgs args, WindowBuilder builder)
    {
        var dialog = DialogFactory.Create(args);
        var window = builder.SetContent(dialog)
                            .Build<MinimalWindow>();

        window.IsHideTopBar = true;
        dialog.ActionSelected += (_, actionSelectedArgs) =>
        {
            // Ok and Yes map to true and Cancel and No map to false. Any other action keeps the
            // current DialogResult, so ShowDialog returns null unless something has already set
            // it.
            window.DialogResult = actionSelectedArgs.Action switch
            {
                ActionType.Ok or ActionType.Yes => true,
                ActionType.Cancel or ActionType.No => false,
                _ => window.DialogResult
            };

            window.Close();
        };

        return window.ShowDialog();
    }

    public static bool? ShowConfirmationDialog(string message) =>
        ShowConfirmationDialog(new MessageArgs { Text = message });

    public static bool? ShowConfirmationDialog(string message, WindowBuilder builder) =>
        ShowConfirmationDialog(new MessageArgs { Text = message }, builder);

    public static bool? ShowConfirmationDialog(MessageArgs args)
    {
        var isConfirmed = (bool?)null;
        // Asks for both Yes and No actions by combining the flags; the callback records the choice
        // in isConfirmed, with Yes giving true and any other action giving false.
        var dialogArgs = new DialogArgs
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Yes | ActionType.No,
            ActionSelected = (_, actionSelectedArgs) => isConfirmed =
                                                            actionSelectedArgs.Action == ActionType.Yes,
            Margin = Constants.MarginConstants.Normal
        };

        // The value returned by ShowDialog is ignored. The result is read from isConfirmed after
        // the modal window closes, and it stays null if the callback never ran.
        ShowDialog(dialogArgs);

        return isConfirmed;
    }

    public static bool? ShowConfirmationDialog(MessageArgs args, WindowBuilder builder)
    {
        var isConfirmed = (bool?)null;
        var dialogArgs = new DialogArgs
        {
            Content = MessageFactory.Create(args),
            Action = ActionType.Yes | ActionType.No,
            ActionSelected = (_, actionSelectedArgs) => isConfirmed =
                                                               actionSelectedArgs.Action == ActionType.Yes,
            Margin = Constants.MarginConstants.Normal
        };

        // Same flow as the overload above, but through the caller's builder, so no ResizeMode is
        // forced.
        ShowDialog(dialogArgs, builder);

        return isConfirmed;
    }
    #endregion

    #region Miscellaneous
    /// <summary>
    /// Hosts the control in a SoapWindow without fixing the resize mode, and returns as soon as the
    /// window is shown.
    /// </summary>
    public static void ShowWindow(UserControl userControl)
    {
        WindowBuilderFactory.Create()
                            .SetContent(userControl)
                            .Build<SoapWindow>()
                            .Show();
    }

    public static void ShowWindow(UserControl userControl, WindowBuilder builder)
    {
        builder.SetContent(userControl)
               .Build<SoapWindow>()
               .Show();
    }

    /// <summary>
    /// Blocks until the window closes and returns whatever DialogResult the window ends with, or
    /// null if none is set.
    /// </summary>
    public static bool? ShowWindowDialog(UserControl userControl)
    {
        return WindowBuilderFactory.Create()
                                   .SetContent(userControl)
                                   .Build<SoapWindow>()
                                   .ShowDialog();
    }

    public static bool? ShowWindowDialog(UserControl userControl, WindowBuilder builder)
    {
        return builder.SetContent(userControl)
                      .Build<SoapWindow>()
                      .ShowDialog();
    }
    #endregion
}
