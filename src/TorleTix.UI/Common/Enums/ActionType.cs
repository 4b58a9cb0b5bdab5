using System;

namespace TorleTix.UI.Common.Enums
{
    /// <summary>
    /// Тип действия.
    /// </summary>
    [Flags]
    public enum ActionType
    {
        /// <summary>
        /// Ничего.
        /// </summary>
        None = 0,

        /// <summary>
        /// Нажатие кнопки Ок.
        /// </summary>
        Ok = 1 << 0,

        /// <summary>
        /// Нажатие кнопки Отмена.
        /// </summary>
        Cancel = 1 << 1,

        /// <summary>
        /// Нажатие кнопки Да.
        /// </summary>
        Yes = 1 << 2,

        /// <summary>
        /// Нажатие кнопки Нет.
        /// </summary>
        No = 1 << 3,

        /// <summary>
        /// Нажатие кнопки Повторить.
        /// </summary>
        Retry = 1 << 4,

        /// <summary>
        /// Нажатие кнопки Отменить.
        /// </summary>
        Abort = 1 << 5,

        /// <summary>
        /// Нажатие кнопки Игнорировать.
        /// </summary>
        Ignore = 1 << 6,
    }
}
