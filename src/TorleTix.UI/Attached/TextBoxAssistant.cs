/*
 * Attaches or detaches a digit-only input behavior on a TextBox as its IsOnlyDigit attached
 * property changes. Any existing instance is removed first, so false leaves none and true leaves
 * one fresh instance.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorleTix.UI.Behaviors.TextBoxBehaviors;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.UI.Attached
{
    public class TextBoxAssistant
    {
        #region IsOnlyDigit Property

        /// <summary>
        /// Свойство IsOnlyDigit обуславливает, что DependencyObject может вводить только цифровые значения.
        /// </summary>
        public static readonly DependencyProperty IsOnlyDigitProperty = DependencyProperty.RegisterAttached("IsOnlyDigit",
            typeof(bool),
            typeof(TextBoxAssistant),
            new PropertyMetadata(false, OnIsOnlyDigitChanged));

        public static bool GetIsOnlyDigit(DependencyObject obj) => (bool)obj.GetValue(IsOnlyDigitProperty);

        public static void SetIsOnlyDigit(DependencyObject obj, bool value) => obj.SetValue(IsOnlyDigitProperty, value);

        private static void OnIsOnlyDigitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Проверяем, что DO - TextBox.
            if (d is not TextBox textBox || e.NewValue is not bool isBehaviorEnabled) return;

            var behaviors = Interaction.GetBehaviors(d);

            // Получаем текущий экземпляр поведения (его целью может быть только TextBox).
            var behavior = behaviors.FirstOrDefault(x => x.GetType() == typeof(TextBoxOnlyDigitBehavior));

            if (behavior is not null)
                behaviors.Remove(behavior);

            if (isBehaviorEnabled)
                behaviors.Add(new TextBoxOnlyDigitBehavior());
        }

        #endregion
    }
}
