using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using TorleTix.UI.Common.Enums;

namespace TorleTix.UI.Themes.Controls;

/// <summary>
///     Полноценный стилизованный пользовательский контрол для отображения сообщений.
/// </summary>
/// <remarks>
///     Содержит заголовок, текст, сноску и иконку соответствующую типу сообщения.
///     Может использоваться во всплывающих окнах и других менее полноценных окнах.
/// </remarks>
public class Message : Control
{
    /// <summary>
    ///     Статический конструктор по умолчания.
    /// </summary>
    static Message()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(Message), new FrameworkPropertyMetadata(typeof(Message)));
    }

    /// <summary>
    ///     Конструктор создает экземпляр класса <see cref="Message" />
    /// </summary>
    public Message()
    {
        // OnMessageTypeChanged never runs for the default type, so the constructor sets its icon
        // as a current value, which a style setter still overrides. It also coerces Header, whose
        // default is null, to the type-based caption.
        SetCurrentValue(IconProperty, GetIconKind(DefaultMessageType));
        CoerceValue(HeaderProperty);
    }

    #region Dependency properties

    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="Header" />.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(
            nameof(Header), typeof(string),
            typeof(Message),
            new PropertyMetadata(DefaultHeader, null, CoerceHeader));

    /// <summary>
    ///     Заголовок сообщения.
    /// </summary>
    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    /// <summary>
    /// Any string, including an empty one, is kept as is. Only null falls back to a caption chosen
    /// by MessageType. Example: Header unset and MessageType Warning give "Внимание".
    /// </summary>
    private static object CoerceHeader(DependencyObject d, object baseValue)
    {
        if (baseValue is string)
            return baseValue;

        return ((Message)d).MessageType switch
        {
            MessageType.None => "Header",
            MessageType.Information => "Информация",
            MessageType.Question => "Подтверждение",
            MessageType.Warning => "Внимание",
            MessageType.Error => "Ошибка",
            _ => "Header"
        };
    }


    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="Text" />
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text), typeof(string),
            typeof(Message), new PropertyMetadata(DefaultText));

    /// <summary>
    ///     Текст сообщения.
    /// </summary>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }


    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="FooterText" />.
    /// </summary>
    public static readonly DependencyProperty FooterTextProperty =
        DependencyProperty.Register(
            nameof(FooterText),
            typeof(string),
            typeof(Message), new PropertyMetadata(DefaultFooterText));

    /// <summary>
    ///     Сноска сообщения.
    /// </summary>
    /// <remarks>
    ///     Используется, например, для вывода деталей ошибки.
    /// </remarks>
    public string? FooterText
    {
        get => (string?)GetValue(FooterTextProperty);
        set => SetValue(FooterTextProperty, value);
    }

    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="Icon" />.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon), typeof(PackIconKind),
            typeof(Message), new PropertyMetadata(DefaultIcon));

    /// <summary>
    ///     Иконка сообщения.
    /// </summary>
    public PackIconKind Icon
    {
        get => (PackIconKind)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="MessageType" />.
    /// </summary>
    public static readonly DependencyProperty MessageTypeProperty =
        DependencyProperty.Register(
            nameof(MessageType), typeof(MessageType),
            typeof(Message),
            new PropertyMetadata(DefaultMessageType, OnMessageTypeChanged));

    /// <summary>
    ///     Тип сообщения.
    /// </summary>
    public MessageType MessageType
    {
        get => (MessageType)GetValue(MessageTypeProperty);
        set => SetValue(MessageTypeProperty, value);
    }

    /// <summary>
    /// SetCurrentValue updates Icon without removing a binding or setter on it. An explicit Icon
    /// set later still overrides the type's icon.
    /// </summary>
    private static void OnMessageTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Message message)
            return;
        message.SetCurrentValue(IconProperty, GetIconKind((MessageType)e.NewValue));
        // Header is re-coerced because its fallback depends on MessageType, so an unset header
        // follows the new type.
        message.CoerceValue(HeaderProperty);
    }


    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="TextAlignment" />.
    /// </summary>
    public static readonly DependencyProperty TextAlignmentProperty
        = TextBlock.TextAlignmentProperty.AddOwner(typeof(Message),
            new FrameworkPropertyMetadata(DefaultTextAlignment));

    /// <summary>
    ///     Определяет способ применения выравнивания к содержимому текста.
    /// </summary>
    public TextAlignment TextAlignment
    {
        get => (TextAlignment)GetValue(TextAlignmentProperty);
        set => SetValue(TextAlignmentProperty, value);
    }


    /// <summary>
    ///     Идентифицирует свойство зависимости <see cref="TextWrapping" />.
    /// </summary>
    public static readonly DependencyProperty TextWrappingProperty
        = TextBlock.TextWrappingProperty.AddOwner(typeof(Message),
            new FrameworkPropertyMetadata(DefaultTextWrapping));

    /// <summary>
    ///     Описывает, как выполняется обтекание содержимого текста по границе содержащего поле.
    /// </summary>
    public TextWrapping TextWrapping
    {
        get => (TextWrapping)GetValue(TextWrappingProperty);
        set => SetValue(TextWrappingProperty, value);
    }

    #endregion


    #region Properties with default value

    /// <summary>
    ///     Значение заголовка по умолчанию.
    /// </summary>
    public static string? DefaultHeader => null;

    /// <summary>
    ///     Значение текста по умолчанию.
    /// </summary>
    public static string DefaultText => string.Empty;

    /// <summary>
    ///     Значение сноски по умолчанию.
    /// </summary>
    public static string? DefaultFooterText => null;

    /// <summary>
    ///     Значение типа сообщения по умолчанию.
    /// </summary>
    public static MessageType DefaultMessageType => MessageType.Information;

    /// <summary>
    ///     Значение иконка сообщения по умолчанию.
    /// </summary>
    /// <remarks>
    ///     Возвращает иконку соответствующую <see cref="DefaultMessageType" />.
    /// </remarks>
    public static PackIconKind DefaultIcon => PackIconKind.Information;

    /// <summary>
    ///     Значение выравнивания в содержимом текста по умолчанию.
    /// </summary>
    public static TextAlignment DefaultTextAlignment => TextAlignment.Justify;

    /// <summary>
    ///     Значение обтекания содержимого текста по умолчанию.
    /// </summary>
    public static TextWrapping DefaultTextWrapping => TextWrapping.Wrap;

    #endregion


    #region Private methods

    /// <summary>
    /// None and any unknown value fall back to DefaultIcon, which is the Information icon. For
    /// None, the header fallback is still "Header".
    /// </summary>
    private static PackIconKind GetIconKind(MessageType messageType)
    {
        return messageType switch
        {
            MessageType.Information => PackIconKind.Information,
            MessageType.Question => PackIconKind.QuestionMark,
            MessageType.Warning => PackIconKind.AlertRemove,
            MessageType.Error => PackIconKind.ErrorOutline,
            _ => DefaultIcon
        };
    }

    #endregion
}
