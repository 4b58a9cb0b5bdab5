using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using System.Globalization;

namespace TorleTix.UI.Behaviors.TextBoxBehaviors
{
	/// <summary>
	/// Provides behavior that restricts the input of a <see cref="TextBox"/> to allow only numeric digits and a single
	/// decimal separator.
	/// </summary>
	/// <remarks>Attach this behavior to a <see cref="TextBox"/> to ensure that only valid numeric input,
	/// including one decimal separator, is permitted. The behavior automatically filters out invalid characters as the
	/// user types, helping to enforce numeric input requirements without requiring additional validation logic. This
	/// behavior does not support specifying a custom set of allowed digits beyond the default numeric and decimal
	/// separator characters.</remarks>
	public class TextBoxOnlyDigitBehavior : Behavior<TextBox>
	{
		#region Readonly fields

		/// <summary>
		/// The separator is taken from the current culture once, when the behavior is created, so a
		/// later change of culture is not picked up. Only its first character is used.
		/// </summary>
		private readonly char _decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

		#endregion

		#region Protected methods

		protected override void OnAttached()
		{
			base.OnAttached();
			// Filtering runs after the text has changed, so pasted and dropped text is filtered as
			// well as typed text.
			AssociatedObject.TextChanged += OnTextChanged;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.TextChanged -= OnTextChanged;
		}

		#endregion

		#region Private methods

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Åger pozycjÄ™ kursora przed zmianÄ… tekstu
			int originalCaretIndex = AssociatedObject.CaretIndex;

			// Pobiera oryginalny tekst z kontrolki
			string originalText = AssociatedObject.Text;

			// Filtruje tylko dozwolone znaki: cyfry i pojedynczy separator dziesietny
			string filteredText = new string(
				originalText
					.Where((c, i) =>
						char.IsDigit(c) ||
						(c == _decimalSeparator && !originalText[..i].Contains(_decimalSeparator)))
					.ToArray());

			// Aktualizuje tekst tylko jeĹ›li nastÄ…piĹ‚a zmiana
			if (originalText != filteredText)
			{
				// Oblicza przesuniÄ™cie wstecz
				int caretAdjustment = originalCaretIndex;
				// For each character before the caret that the filter removed, the caret moves
				// back one position. For example, with "1a2" and the caret at 3, the result is
				// "12" with the caret at 2.
				for (int i = 0; i < originalCaretIndex; i++)
				{
					if (!char.IsDigit(originalText[i]) && originalText[i] != _decimalSeparator)
						caretAdjustment--;
					else if (originalText[i] == _decimalSeparator && originalText[..i].Contains(_decimalSeparator))
						caretAdjustment--;
				}

				// Setting Text raises TextChanged again. On that second pass the text is already
				// filtered, so the change check stops any further recursion.
				AssociatedObject.Text = filteredText;

				// Przywraca pozycjÄ™ kursora ale tylko przesuwajÄ…c wstecz w razie potrzeby
				AssociatedObject.CaretIndex = Math.Min(caretAdjustment, filteredText.Length);
			}
		}

		#endregion
	}
}
