/*
 * Lists message kinds, with None as the zero default value.
 */
namespace TorleTix.UI.Common.Enums
{
    /// <summary>
    /// Тип сообщения.
    /// </summary>
    public enum MessageType
    {
        None,
        Information,
        Question,
        Warning,
        Error,
    }
}
