// Replacement for the AvalonEdit text editor (namespaces ICSharpCode.AvalonEdit, .Editing and .Rendering),
// which no package registry serves; a plain stand-in, as the editor is not rebuilt: TextEditor is a plain
// WPF TextBox, its TextView lays out no visual lines and draws no background renderers, and the
// visual-line types carry only the members the program reads or overrides.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            Document = new TextDocument(this);
            TextArea = new TextArea(this);
        }

        public TextArea TextArea { get; }

        public TextDocument Document { get; }

        public int CaretOffset
        {
            get { return CaretIndex; }
            set { CaretIndex = value; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            Document.Version++;
            base.OnTextChanged(e);
        }
    }

    /// <summary>The editor's text; Version changes with every change of it.</summary>
    public class TextDocument
    {
        private readonly TextBox _owner;

        internal TextDocument(TextBox owner)
        {
            _owner = owner;
        }

        public int Version { get; internal set; }

        public string GetText(int offset, int length)
        {
            return _owner.Text.Substring(offset, length);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea(TextBox owner)
        {
            TextView = new TextView(owner);
        }

        public TextView TextView { get; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Background
    }

    public enum VisualYPosition
    {
        LineTop
    }

    /// <summary>Drawn on a layer of the text view; this stand-in's view draws none.</summary>
    public interface IBackgroundRenderer
    {
    }

    public interface ITextRunConstructionContext
    {
    }

    public class TextView : FrameworkElement
    {
        private readonly TextBox _owner;

        internal TextView(TextBox owner)
        {
            _owner = owner;
        }

        /// <summary>Always empty: the stand-in lays out no visual lines.</summary>
        public ReadOnlyCollection<VisualLine> VisualLines { get; } = new ReadOnlyCollection<VisualLine>(new List<VisualLine>());

        /// <summary>The editor's current scroll position.</summary>
        public Vector ScrollOffset
        {
            get { return new Vector(_owner.HorizontalOffset, _owner.VerticalOffset); }
        }

        public double LineSpacing { get; set; }

        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new List<IBackgroundRenderer>();

        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }
    }

    /// <summary>One document line as laid out: its elements and the text lines it wraps into.</summary>
    public class VisualLine
    {
        internal VisualLine(string text, double visualTop, IList<VisualLineText> elements, IList<TextLine> textLines)
        {
            Text = text;
            VisualTop = visualTop;
            Elements = new ReadOnlyCollection<VisualLineText>(elements);
            TextLines = new ReadOnlyCollection<TextLine>(textLines);
        }

        internal string Text { get; }

        internal double VisualTop { get; }

        public ReadOnlyCollection<VisualLineText> Elements { get; }

        public ReadOnlyCollection<TextLine> TextLines { get; }

        public int GetTextLineVisualStartColumn(TextLine textLine)
        {
            return TextLines.TakeWhile(line => line != textLine).Sum(line => line.Length);
        }

        public double GetTextLineVisualYPosition(TextLine textLine, VisualYPosition yPositionMode)
        {
            return VisualTop + TextLines.TakeWhile(line => line != textLine).Sum(line => line.Height);
        }
    }

    /// <summary>A run of a visual line's text, one visual column per character.</summary>
    public class VisualLineText
    {
        public VisualLineText(VisualLine parentVisualLine, int length)
        {
            ParentVisualLine = parentVisualLine;
            VisualLength = length;
        }

        public VisualLine ParentVisualLine { get; }

        public int VisualColumn { get; internal set; }

        public int VisualLength { get; }

        public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();

        public virtual TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return new TextCharacters(ParentVisualLine.Text, startVisualColumn,
                VisualColumn + VisualLength - startVisualColumn, TextRunProperties);
        }

        protected virtual void OnQueryCursor(QueryCursorEventArgs e)
        {
        }

        protected virtual void OnMouseDown(MouseButtonEventArgs e)
        {
        }
    }

    /// <summary>Text run properties whose foreground an element may change.</summary>
    public class VisualLineElementTextRunProperties : TextRunProperties
    {
        private Brush _foregroundBrush = SystemColors.ControlTextBrush;

        public void SetForegroundBrush(Brush foregroundBrush)
        {
            _foregroundBrush = foregroundBrush;
        }

        public override Brush ForegroundBrush => _foregroundBrush;

        public override Typeface Typeface { get; } = new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle,
            SystemFonts.MessageFontWeight, FontStretches.Normal);

        public override double FontRenderingEmSize => SystemFonts.MessageFontSize;

        public override double FontHintingEmSize => SystemFonts.MessageFontSize;

        public override TextDecorationCollection TextDecorations => null;

        public override Brush BackgroundBrush => null;

        public override CultureInfo CultureInfo => CultureInfo.CurrentUICulture;

        public override TextEffectCollection TextEffects => null;
    }
}
