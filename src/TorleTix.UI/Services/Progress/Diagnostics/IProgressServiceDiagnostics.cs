using System;

namespace TorleTix.UI.Services.Progress.Diagnostics
{
    /// <summary>
    /// Диагностика <see cref="IProgressService"/>.
    /// </summary>
    public interface IProgressServiceDiagnostics
    {
        /// <summary>
        /// Отслеживает сообщение.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        void Trace(string message);

        /// <summary>
        /// Отслеживает ошибку.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="exception">Исключение.</param>
        void Error(string message, Exception exception);
    }
}
