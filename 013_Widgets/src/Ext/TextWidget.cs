using System;
using System.Collections.Generic;
using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// A label drawn on its own canvas. Text is measured with Font, or Styles.DefaultFont when that
    /// is unset. Multiline wraps at spaces to the width; Ellipsize cuts what does not fit and ends
    /// it with an ellipsis.
    /// </summary>
    public class TextWidget : CanvasWidget
    {
        private string _text = "";
        private RgbaColor _textColor = new RgbaColor(0, 0, 0);
        private float _fontSize = 14;
        private IFont? _font;
        private TextAlignment _horizontalTextAlignment = TextAlignment.Center;
        private TextAlignment _verticalTextAlignment = TextAlignment.Center;
        private bool _ellipsize;
        private bool _multiline;
        private float _wrappedWidth = float.NaN;
        internal bool AutoHugging;
        internal bool AutoWrapping;

        public TextWidget()
        {
            // A wrapped text follows its width: a new width gives new lines and so a new height.
            SizeValue.Changed += () =>
            {
                if (AutoWrapping && Width != _wrappedWidth)
                {
                    WrapText2();
                }
            };
        }

        public string Text { get => _text; set => Set(ref _text, value ?? ""); }
        public RgbaColor TextColor { get => _textColor; set => Set(ref _textColor, value); }
        public float FontSize { get => _fontSize; set => Set(ref _fontSize, value); }
        public IFont? Font { get => _font; set => Set(ref _font, value); }
        public TextAlignment HorizontalTextAlignment { get => _horizontalTextAlignment; set => Set(ref _horizontalTextAlignment, value); }
        public TextAlignment VerticalTextAlignment { get => _verticalTextAlignment; set => Set(ref _verticalTextAlignment, value); }
        public bool Ellipsize { get => _ellipsize; set => Set(ref _ellipsize, value); }
        public bool Multiline { get => _multiline; set => Set(ref _multiline, value); }

        public string? StyleId
        {
            set => Styles.Apply(this, value);
        }

        /// <summary>
        /// Sizes the widget to its text now: a single line gets the text's width and height, a
        /// multiline text keeps its width and gets the height of its wrapped lines.
        /// </summary>
        public void Hug()
        {
            if (_multiline)
            {
                WrapText2();
            }
            else
            {
                Size = Measure(_text);
            }
        }

        /// <summary>
        /// Sets the height to that of the text wrapped at the current width.
        /// </summary>
        public void WrapText2()
        {
            _wrappedWidth = Width;
            Height = Lines(Width, true).Count * LineHeight;
        }

        protected override void OnVisualChanged()
        {
            base.OnVisualChanged();
            if (AutoHugging)
            {
                Hug();
            }
            else if (AutoWrapping)
            {
                WrapText2();
            }
        }

        public override IEnumerable<AVisualUnit> OnVisual(double width, double height)
        {
            float lineHeight = LineHeight;
            var lines = Lines((float)width, _multiline);
            bool cut = false;
            if (_ellipsize)
            {
                int fit = _multiline ? Math.Max(1, (int)(height / lineHeight)) : 1;
                if (lines.Count > fit)
                {
                    lines = lines.GetRange(0, fit);
                    cut = true;
                }
                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i] = Ellipsized(lines[i], (float)width, cut && i == lines.Count - 1);
                }
            }

            var units = new List<AVisualUnit>();
            float top = Align(_verticalTextAlignment, (float)height, lines.Count * lineHeight);
            for (int i = 0; i < lines.Count; i++)
            {
                float x = Align(_horizontalTextAlignment, (float)width, Measure(lines[i]).W);
                // Baseline: the line's middle plus about half a capital's height, so the capitals
                // sit centred in the line.
                float baseline = top + i * lineHeight + lineHeight / 2 + _fontSize * 0.35f;
                units.Add(new TextUnit(lines[i], (x, baseline), _fontSize, _textColor));
            }
            return units;
        }

        /// <summary>
        /// Without any font (no platform yet) an average glyph width keeps layout going.
        /// </summary>
        internal (float W, float H) Measure(string text)
        {
            return (_font ?? Styles.DefaultFont)?.MeasureText2(text, _fontSize) ?? (text.Length * _fontSize * 0.55f, _fontSize * 1.3f);
        }

        private float LineHeight => Measure("").H;

        private List<string> Lines(float width, bool wrap)
        {
            if (!wrap)
            {
                return new List<string> { _text };
            }
            var lines = new List<string>();
            foreach (var paragraph in _text.Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Measure(longer).W > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = longer;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private string Ellipsized(string line, float width, bool cut)
        {
            if (!cut && Measure(line).W <= width)
            {
                return line;
            }
            while (line.Length > 0 && Measure(line + "…").W > width)
            {
                line = line.Substring(0, line.Length - 1);
            }
            return line + "…";
        }

        private static float Align(TextAlignment alignment, float space, float size) => alignment switch
        {
            TextAlignment.Center => (space - size) / 2,
            TextAlignment.Far => space - size,
            _ => 0,
        };
    }

    /// <summary>
    /// What the app supplies for text and styles: the framework has no fonts or colours of its
    /// own. A StyleId picks the look registered under that name; an unknown one changes nothing.
    /// </summary>
    public static class Styles
    {
        public static IFont? DefaultFont { get; set; }

        public static readonly Dictionary<string, Action<AWidget>> ById = new Dictionary<string, Action<AWidget>>();

        internal static void Apply(AWidget widget, string? styleId)
        {
            if (styleId != null && ById.TryGetValue(styleId, out var look))
            {
                look(widget);
            }
        }
    }
}
