using System;

namespace TorleTix.UI.Helpers.WindowBuilders.Common
{
    /// <summary>
    /// Базовый билдер окна с хостом диалогов.
    /// </summary>
    /// <typeparam name="TBuilder">Билдер.</typeparam>
    public interface IBaseHostWindowBuilder<out TBuilder> : IBaseWindowBuilder<TBuilder>
        where TBuilder : IBaseHostWindowBuilder<TBuilder>
    {
        /// <summary>
        /// Устанавливает версию.
        /// </summary>
        /// <param name="version">Версия.</param>
        TBuilder SetVersion(Version version);

        /// <summary>
        /// Устанавливает мануал.
        /// </summary>
        /// <param name="manual">Мануал.</param>
        TBuilder SetManual(string manual);

        /// <summary>
        /// Устанавливает идентификатор для диалогового окна.
        /// </summary>
        /// <param name="dialogIdentifier">Идентификатор для диалогового окна.</param>
        TBuilder SetDialogIdentifier(string dialogIdentifier);

        /// <summary>
        /// Устанавливает необходимость закрывать диалоговое окно при нажатии по фону.
        /// </summary>
        /// <param name="isCloseDialogHostOnClickAway">true - в случае закрытия диалогового окна при клике по фону, в противном случае false.</param>
        TBuilder SetIsCloseDialogHostOnClickAway(bool isCloseDialogHostOnClickAway);
    }
}
