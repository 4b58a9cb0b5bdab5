namespace TorleTix.UI.Services.Progress
{
    /// <summary>
    /// Интерфейс сервиса для работы с прогрессом.
    /// </summary>
    public interface IProgressService
    {

        /// <summary>
        /// Отобразить сообщение прогресса.
        /// </summary>
        IProgressService Show();

        /// <summary>
        /// Установить текущее значение по прогрессу.
        /// </summary>
        /// <param name="value">Значение.</param>
        IProgressService Set(double value);

        /// <summary>
        /// Установить минимально/максимальное значения прогресса.
        /// </summary>
        /// <param name="minimum">Минимальное значение.</param>
        /// <param name="maximum">Максимальное значение.</param>
        IProgressService Set(double minimum, double maximum);

        /// <summary>
        /// Установить ширину окна.
        /// </summary>
        /// <param name="width">Ширина окна.</param>
        IProgressService SetWidth(double width);

        /// <summary>
        /// Установить высоту окна.
        /// </summary>
        /// <param name="height">Высота окна.</param>
        IProgressService SetHeight(double height);

        /// <summary>
        /// Установить необходимость индетерминированного поведения окна прогресса.
        /// </summary>
        /// <param name="isIndeterminate">true - использовать, в противном случае false.</param>
        IProgressService SetIndeterminate(bool isIndeterminate);

        /// <summary>
        /// Установить возможность закрыть окно нажатием кнопки Остановить.
        /// </summary>
        /// <param name="isDoneEnabled">true - доступно, в противном случае false.</param>
        IProgressService SetDoneEnabled(bool isDoneEnabled);

        /// <summary>
        /// Установить заголовок окна прогресса.
        /// </summary>
        /// <param name="caption">Заголовок.</param>
        IProgressService SetCaption(string caption);

        /// <summary>
        /// Добавить сообщение отображаемое в прогрессе.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        IProgressService AddMessage(object message);

        /// <summary>
        /// Удалить все сообщения прогресса.
        /// </summary>
        IProgressService ClearMessages();

        /// <summary>
        /// Закрыть окно прогресса.
        /// </summary>
        void Close();
    }
}
