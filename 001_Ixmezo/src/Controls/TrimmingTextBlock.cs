/*
 * A content control holding a single non-wrapping TextBlock that shortens Text from the end and
 * appends "..." until it fits the available width. MeasureOverride first measures the full text at
 * unlimited width. It then drops one character at a time and measures again after each cut. A
 * change to Text invalidates measure, so trimming is redone. A change to TextStyle copies the
 * style onto the inner TextBlock.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixmezo.Controls
{
    public class TrimmingTextBlock : ContentControl
    {
        /// <summary>
        /// The inner TextBlock is the Content, and MeasureOverride writes the trimmed string into
        /// it, so what is displayed can differ from Text.
        /// </summary>
        private TextBlock _textBlock;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        public TrimmingTextBlock()
        {
            this.DefaultStyleKey = typeof(TrimmingTextBlock);
            _textBlock = new TextBlock();
            _textBlock.TextWrapping = TextWrapping.NoWrap;
            this.Content = _textBlock;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With unlimited width, the TextBlock reports its natural one-line width instead of a
            // width clamped to the space offered.
            Size borderAvailableSize = new Size(double.PositiveInfinity, availableSize.Height);

            string originalText = this.Text;
            string text = originalText;
            _textBlock.Text = text;
            Size sizeRequirement = base.MeasureOverride(borderAvailableSize);

            while (sizeRequirement.Width > availableSize.Width
                && text.Length > 0)
            {
                int prevLength = text.Length;
                text = text.Substring(0, text.Length - 1);
                if (text.Length == prevLength)
                    break;
                // Example: "Hello" with room for only "He..." becomes "Hell...", then "Hel...",
                // then "He...", and the loop stops there. If text runs out first, "..." alone is
                // left even if it still does not fit.
                _textBlock.Text = text + "...";
                sizeRequirement = base.MeasureOverride(borderAvailableSize);
            }

            // The final measure uses the real available size, so the returned size is constrained
            // while the TextBlock keeps the last trimmed text.
            return base.MeasureOverride(availableSize);
        }

        private static void Text_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var me = obj as TrimmingTextBlock;
            if (me != null)
            {
                me.InvalidateMeasure();
            }
        }

        private static void TextStyle_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var me = obj as TrimmingTextBlock;
            if (me != null)
            {
                me.SetTextBlockStyle(args.NewValue as Style);
                // Only an arrange pass is requested here, unlike Text_Changed, which requests a
                // new measure.
                me.InvalidateArrange();
            }
        }
        
        private void SetTextBlockStyle(Style style)
        {
            _textBlock.Style = style;
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TrimmingTextBlock), new PropertyMetadata(null, Text_Changed));

        public static readonly DependencyProperty TextStyleProperty =
            DependencyProperty.Register("TextStyle", typeof(Style), typeof(TrimmingTextBlock), new PropertyMetadata(null, TextStyle_Changed));
    }
}
