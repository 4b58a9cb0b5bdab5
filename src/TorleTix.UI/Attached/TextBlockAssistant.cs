/*
 * Rebuilds a TextBlock's inlines each time its highlight text changes. The current Text is split
 * into plain runs and background-highlighted runs, one for every case-insensitive match. Empty
 * text, an empty search, no match or no enclosing window each produce a single plain run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TorleTix.UI.Extensions;
using TorleTix.UI.Helpers;

namespace TorleTix.UI.Attached
{
    /// <summary>
    /// Вспомогательный класс для TextBlock.
    /// </summary>
    public static class TextBlockAssistant
    {
        #region HighlightText Property

        /// <summary>
        /// Требуемый текст для выделения.
        /// </summary>
        public static readonly DependencyProperty HighlightTextProperty = DependencyProperty.RegisterAttached("HighlightText",
            typeof(string),
            typeof(TextBlockAssistant),
            new PropertyMetadata(default(string)!, OnHighlightTextChanged));

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static string GetHighlightText(DependencyObject obj) => (string)obj.GetValue(HighlightTextProperty);

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetHighlightText(DependencyObject obj, string value) => obj.SetValue(HighlightTextProperty, value);

        private static void OnHighlightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock textBlock) return;

            // Распробуем текст для поиска.
            var text = textBlock.Text;
            // A null or non-string value becomes null and falls into the plain branch below.
            var searchText = e.NewValue as string;

            // Text was read above, before this clear, because emptying Inlines also empties the
            // block's Text.
            textBlock.Inlines.Clear();

            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(searchText))
            {
                textBlock.Inlines.Add(new Run(text));
            }
            else
            {
                // Требуется найти слово или часть слова в тексте.
                var startIndex = text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0)
                {
                    textBlock.Inlines.Add(new Run(text));
                }
                else
                {
                    // The highlight brush is looked up from the window's resources, so this branch
                    // needs the block to be in a window; outside one the text stays plain.
                    var window = Window.GetWindow(textBlock);
                    if (window is null)
                    {
                        textBlock.Inlines.Add(new Run(text));
                        return;
                    }

                    var lastIndex = 0;

                    // Example: text "abcab", search "AB": the match at 0 highlights "ab" and the
                    // search resumes at 2, finding 3; "c" becomes a plain run for 2 to 3, "ab" at
                    // 3 is highlighted, and lastIndex 5 equals the length, so no tail run follows.
                    while (startIndex >= 0)
                    {
                        if (startIndex > lastIndex)
                        {
                            textBlock.Inlines.Add(new Run(text.Substring(lastIndex, startIndex - lastIndex)));
                        }

                        // Substring keeps the text's own casing, so the highlight shows the
                        // original letters rather than the search string's.
                        var highlightRun = new Run(text.Substring(startIndex, searchText.Length))
                        {
                            Background = (SolidColorBrush)window.FindResource("PrimaryHueLightBrush")
                        };
                        textBlock.Inlines.Add(highlightRun);

                        lastIndex = startIndex + searchText.Length;
                        // Searching from the end of the previous match means matches never
                        // overlap: "aaa" with "aa" highlights only the first two letters.
                        startIndex = text.IndexOf(searchText, lastIndex, StringComparison.OrdinalIgnoreCase);
                    }

                    if (lastIndex < text.Length)
                    {
                        textBlock.Inlines.Add(new Run(text.Substring(lastIndex)));
                    }
                }
            }
        }

        #endregion
    }
}
