/*
 * An AvalonEdit text element for one date token span. It draws in the theme accent color, shows a
 * hand cursor, and on a left click passes its token to the generator's AddIgnoreToken.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using gartaVia.Util;

namespace gartaVia.Views.QuickAdd
{
    public sealed class DateTokenTextElement: VisualLineText
    {
        private readonly DateTokenGenerator _generator;

        // token:目前显示的token
        private readonly string _token;

        /// <summary>
        ///     Creates a visual line text element with the specified length.
        ///     It uses the <see cref="T:ICSharpCode.AvalonEdit.Rendering.ITextRunConstructionContext"/> to get the context for construction the text run.
        /// </summary>
        public DateTokenTextElement(VisualLine parentVisualLine, int length, string token,
            DateTokenGenerator generator) : base(parentVisualLine, length)
        {
            _token = token;
            _generator = generator;
        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            // Sets the brush on this element's run properties before the base class builds the
            // run, so the run carries the accent color.
            TextRunProperties.SetForegroundBrush(ThemeUtil.GetColor("TextAccentColor"));
            return base.CreateTextRun(startVisualColumn, context);
        }

        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            // Marks the query as handled so the hand cursor set next is the one used over this
            // span.
            e.Handled = true;
            e.Cursor = Cursors.Hand;
            base.OnQueryCursor(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only an unhandled left press acts. With a null generator the click is still marked
            // handled but does nothing else.
            if (e.ChangedButton == MouseButton.Left && !e.Handled)
            {
                e.Handled = true;
                _generator?.AddIgnoreToken(_token);
            }
        }
    }
}
