using System.ComponentModel;

namespace TorleTix.UI.Common.Contracts
{
    /// <summary>
    /// Информация о ViewModel с валидацией.
    /// </summary>
    public interface IValidateViewModel : INotifyDataErrorInfo
    {
        /// <summary>
        /// Выполняет валидацию.
        /// </summary>
        bool Validate();
    }
}
