using System.Windows;

namespace TorleTix.UI.Helpers.WindowBuilders.Common
{
    /// <summary>
    /// Базовый билдер окна.
    /// </summary>
    /// <typeparam name="TBuilder">Билдер.</typeparam>
    public interface IBaseWindowBuilder<out TBuilder> : IWindowBuilder<TBuilder>
        where TBuilder : IBaseWindowBuilder<TBuilder>
    {
        /// <summary>
        /// Устанавливает угловой радиус.
        /// </summary>
        /// <param name="cornerRadius">Угловой радиус.</param>
        TBuilder SetCornerRadius(CornerRadius cornerRadius);
    }
}
