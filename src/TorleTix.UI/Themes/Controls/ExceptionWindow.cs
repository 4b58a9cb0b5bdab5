/*
 * Shows a single exception in a themed window and lets the user copy its details or send a report.
 * After the template is applied, the message, type name and formatted stack trace are written into
 * named TextBlock parts. A context menu on the info block copies that text, and the send button
 * opens a compose URL built from the same text, then closes the window. Text is always read back
 * from the TextBlocks' inlines rather than from the exception object.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorleTix.UI.Extensions;

namespace TorleTix.UI.Themes.Controls;

using Localization = TorleTix.UI.Resources.Localization;

/// <summary>
/// The parts are looked up by these names; each is then dereferenced with the null-forgiving
/// operator, so a template without any of these parts fails when the window applies its template.
/// </summary>
[TemplatePart(Name = EXCEPTION_INFO_BLOCK, Type = typeof(FrameworkElement))]
[TemplatePart(Name = EXCEPTION_MESSAGE_TEXT_BLOCK_NAME, Type = typeof(TextBlock))]
[TemplatePart(Name = EXCEPTION_TYPE_TEXT_BLOCK_NAME, Type = typeof(TextBlock))]
[TemplatePart(Name = EXCEPTION_STACK_TRACE_TEXT_BLOCK_NAME, Type = typeof(TextBlock))]
[TemplatePart(Name = SEND_BUTTON_NAME, Type = typeof(Button))]
public class ExceptionWindow : Base.BaseWindow
{
    #region Constants

    private const string EXCEPTION_INFO_BLOCK = "PART_ExceptionInfoBlock";
    private const string EXCEPTION_MESSAGE_TEXT_BLOCK_NAME = "PART_ExceptionMessageTextBlock";
    private const string EXCEPTION_TYPE_TEXT_BLOCK_NAME = "PART_ExceptionTypeTextBlock";
    private const string EXCEPTION_STACK_TRACE_TEXT_BLOCK_NAME = "PART_ExceptionStackTraceTextBlock";
    private const string SEND_BUTTON_NAME = "PART_SendButton";

    #endregion

    #region Fields

    private readonly Exception _exception;

    private FrameworkElement? _exceptionInfoBlock;
    private TextBlock? _exceptionMessageTextBlock;
    private TextBlock? _exceptionTypeTextBlock;
    private TextBlock? _exceptionStackTraceTextBlock;
    private Button? _sendButton;

    #endregion

    #region Constructors

    static ExceptionWindow()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExceptionWindow),
            new FrameworkPropertyMetadata(typeof(ExceptionWindow)));
    }

    /// <summary>
    /// FindResource throws if no style is keyed by the ExceptionWindow type, so that style must be
    /// reachable from this window's resources or from the application's resources.
    /// </summary>
    private ExceptionWindow()
    {
        Style = (Style)FindResource(typeof(ExceptionWindow))!;
    }

    /// <summary>
    /// This is the only way to construct the window from outside, and it supplies the exception
    /// that SetExceptionData reads.
    /// </summary>
    internal ExceptionWindow(Exception exception) : this()
    {
        _exception = exception;
        Title = Localization.Exception.Error;
    }

    #endregion

    #region PublicMethods

    /// <summary>
    /// The order matters: the parts must be fetched before anything writes to them or attaches the
    /// menu and click handler.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        GetCommonComponents();
        SetExceptionData();
        AddContextMenu();
        SubscribeEvents();
    }

    #endregion

    #region PrivateMethods

    #region UpdateContent

    private void GetCommonComponents()
    {
        _exceptionInfoBlock = (FrameworkElement)GetTemplateChild(EXCEPTION_INFO_BLOCK);
        _exceptionMessageTextBlock = (TextBlock)GetTemplateChild(EXCEPTION_MESSAGE_TEXT_BLOCK_NAME);
        _exceptionTypeTextBlock = (TextBlock)GetTemplateChild(EXCEPTION_TYPE_TEXT_BLOCK_NAME);
        _exceptionStackTraceTextBlock = (TextBlock)GetTemplateChild(EXCEPTION_STACK_TRACE_TEXT_BLOCK_NAME);
        _sendButton = (Button)GetTemplateChild(SEND_BUTTON_NAME);
    }

    /// <summary>
    /// Setting Text stores the message as a single Run in Inlines. The type and stack trace are
    /// each added as a bold localized label followed by the value, which is why the copy and report
    /// text include those labels.
    /// </summary>
    private void SetExceptionData()
    {
        _exceptionMessageTextBlock!.Text = _exception.Message;

        _exceptionTypeTextBlock!.Inlines.AddRange(
            new Inline[]
            {
                new Run($"{Localization.Exception.Type}: ") { FontWeight = FontWeights.Bold },
                new Run(_exception.GetType().Name)
            }
        );

        _exceptionStackTraceTextBlock!.Inlines.AddRange(
            new Inline[]
            {
                new Run($"{Localization.Exception.StackTrace}: ") { FontWeight = FontWeights.Bold },
                new Run(_exception.GetFormatted())
            }
        );
    }

    private void AddContextMenu()
    {
        ContextMenu contextMenu = new ContextMenu();

        MenuItem copyMenuItem = new MenuItem { Header = Localization.Exception.Copy };
        // Joins the message, type and stack trace with '\n', flattening each block's inlines, and
        // puts the result on the clipboard.
        copyMenuItem.Click += ((_, _) =>
        {
            string exceptionText = $"{GetTextFromInlines(_exceptionMessageTextBlock!.Inlines)}\n{GetTextFromInlines(_exceptionTypeTextBlock!.Inlines)}\n{GetTextFromInlines(_exceptionStackTraceTextBlock!.Inlines)}";
            if (!string.IsNullOrEmpty(exceptionText)) Clipboard.SetText(exceptionText);
        });

        contextMenu.Items.Add(copyMenuItem);
        _exceptionInfoBlock!.ContextMenu = contextMenu;
    }

    #endregion

    #region SetEvent

    private void SubscribeEvents()
    {
        _sendButton!.Click += OnSendButtonClick;
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// Shell execution hands the URL to the system's default handler, typically a browser. The
    /// window closes right after the launch, without waiting for the handler.
    /// </summary>
    private void OnSendButtonClick(object sender, RoutedEventArgs e)
    {
        var url = GenerateReportMailMessage();
        var psi = new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        };
        System.Diagnostics.Process.Start(psi);

        Close();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// The body holds a localized intro, the message and the stack trace, separated by CRLF line
    /// breaks; the type line is not included.
    /// </summary>
    private string GenerateReportMailMessage()
    {
        var subject = Localization.Exception.MailSubject;
        var body = $"{Localization.Exception.Body}.\r\n\r\n" +
                   $"{Localization.Exception.Error}: {GetTextFromInlines(_exceptionMessageTextBlock!.Inlines)}\r\n" +
                   $"{Localization.Exception.StackTrace}: {GetTextFromInlines(_exceptionStackTraceTextBlock!.Inlines)}";

        // EscapeDataString percent-encodes reserved characters, so "a&b" becomes "a%26b" and line
        // breaks become "%0D%0A", keeping the subject and body from splitting the query string.
        var escapedSubject = Uri.EscapeDataString(subject);
        var escapedBody = Uri.EscapeDataString(body);
        const string to = "dev@vendor.example";

        var mailto =
            $"https://e.mail.ru/compose/?mailto={Uri.EscapeDataString(to)}&subject={escapedSubject}&body={escapedBody}";

        return mailto;
    }

    /// <summary>
    /// An empty collection yields an empty string.
    /// </summary>
    private string GetTextFromInlines(InlineCollection inlines)
    {
        return string.Join("", inlines.Select(GetTextFromInline));
    }

    /// <summary>
    /// Span covers subclasses such as Bold and Italic, whose nested inlines are flattened
    /// recursively. Any other inline kind, such as an InlineUIContainer, contributes no text.
    /// </summary>
    private string GetTextFromInline(Inline inline)
    {
        return inline switch
        {
            Run run => run.Text,
            Span span => GetTextFromInlines(span.Inlines),
            LineBreak => Environment.NewLine,
            _ => string.Empty
        };
    }

    #endregion

    #endregion
}
