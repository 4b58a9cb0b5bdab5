using System.Windows;

namespace TorleTix.UI.Helpers.WindowBuilders.Common
{
    /// <summary>
    /// Билдер окна.
    /// </summary>
    public interface IWindowBuilder<out TBuilder>
        where TBuilder : IWindowBuilder<TBuilder>
    {
        /// <summary>
        /// Устанавливает заголовок окна.
        /// </summary>
        /// <param name="title">Заголовок окна.</param>
        TBuilder SetTitle(string title);

        /// <summary>
        /// Устанавливает владельца окна.
        /// </summary>
        /// <param name="owner">Владелец окна.</param>
        TBuilder SetOwner(Window owner);

        /// <summary>
        /// Устанавливает содержимое окна.
        /// </summary>
        /// <param name="content">Содержимое окна.</param>
        TBuilder SetContent(object content);

        /// <summary>
        /// Устанавливает режим изменения размеров.
        /// </summary>
        /// <param name="resizeMode">Режим изменения размеров.</param>
        TBuilder SetResizeMode(ResizeMode resizeMode);

        /// <summary>
        /// Устанавливает внешние отступы окна.
        /// </summary>
        /// <param name="margin">Внешние отступы окна.</param>
        TBuilder SetMargin(Thickness margin);

        /// <summary>
        /// Устанавливает внутренние отступы окна.
        /// </summary>
        /// <param name="padding">Внутренние отступы окна.</param>
        TBuilder SetPadding(Thickness padding);

        /// <summary>
        /// Устанавливает высоту окна.
        /// </summary>
        /// <param name="height">Высота окна.</param>
        TBuilder SetHeight(double height);

        /// <summary>
        /// Устанавливает минимальную высоту окна.
        /// </summary>
        /// <param name="height">Минимальная высота окна.</param>
        TBuilder SetMinHeight(double height);

        /// <summary>
        /// Устанавливает максимальную высоту окна.
        /// </summary>
        /// <param name="height">Максимальная высота окна.</param>
        TBuilder SetMaxHeight(double height);

        /// <summary>
        /// Устанавливает ширину окна.
        /// </summary>
        /// <param name="width">Ширина окна.</param>
        TBuilder SetWidth(double width);

        /// <summary>
        /// Устанавливает минимальную ширину окна.
        /// </summary>
        /// <param name="width">Минимальная ширина окна.</param>
        TBuilder SetMinWidth(double width);

        /// <summary>
        /// Устанавливает максимальную ширину окна.
        /// </summary>
        /// <param name="width">Максимальная ширина окна.</param>
        TBuilder SetMaxWidth(double width);
    }
}
