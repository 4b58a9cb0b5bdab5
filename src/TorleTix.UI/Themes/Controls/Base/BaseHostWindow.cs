using System;
using System.Windows;

namespace TorleTix.UI.Themes.Controls.Base
{
    /// <summary>
    /// Окно, в шаблоне которого размещён DialogHost для диалогов его содержимого.
    /// </summary>
    /// <remarks>The template's DialogHost takes its Identifier from <see cref="DialogIdentifier"/>
    /// and its CloseOnClickAway from <see cref="IsCloseDialogHostOnClickAway"/>, so
    /// <c>DialogHost.Show(content, window.DialogIdentifier)</c> opens a dialog over this window's
    /// content.</remarks>
    public abstract class BaseHostWindow : BaseWindow
    {
        public static readonly DependencyProperty DialogIdentifierProperty =
            DependencyProperty.Register(nameof(DialogIdentifier), typeof(string), typeof(BaseHostWindow));

        public static readonly DependencyProperty IsCloseDialogHostOnClickAwayProperty =
            DependencyProperty.Register(nameof(IsCloseDialogHostOnClickAway), typeof(bool), typeof(BaseHostWindow),
                new PropertyMetadata(false));

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register(nameof(Version), typeof(Version), typeof(BaseHostWindow));

        protected BaseHostWindow()
        {
            // Unique per window, so two host windows never share a dialog host.
            DialogIdentifier = $"{GetType().Name}.{Guid.NewGuid():N}";
        }

        /// <summary>
        /// The Identifier of the window's DialogHost.
        /// </summary>
        public string DialogIdentifier
        {
            get => (string)GetValue(DialogIdentifierProperty);
            set => SetValue(DialogIdentifierProperty, value);
        }

        /// <summary>
        /// Whether a click outside an open dialog closes it.
        /// </summary>
        public bool IsCloseDialogHostOnClickAway
        {
            get => (bool)GetValue(IsCloseDialogHostOnClickAwayProperty);
            set => SetValue(IsCloseDialogHostOnClickAwayProperty, value);
        }

        /// <summary>
        /// The program version shown in the title bar; nothing is shown when null.
        /// </summary>
        public Version? Version
        {
            get => (Version?)GetValue(VersionProperty);
            set => SetValue(VersionProperty, value);
        }
    }
}
