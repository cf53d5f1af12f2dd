using System;
using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// A tappable rounded box with an optional icon in the middle and a label. A tap released
    /// inside fires Command and then ClickAction; with neither set it still takes the tap, which
    /// lets a plain button serve as a backdrop that stops touches.
    /// </summary>
    public class ButtonWidget : ContainerWidget
    {
        public readonly BindableCallback Command = new BindableCallback();

        private readonly BorderWidget _border = new BorderWidget();
        private readonly ImageWidget _icon = new ImageWidget { Visible = false };
        private readonly TextWidget _label = new TextWidget();
        private Vector2 _iconSize;
        private Thickness _padding;
        internal bool AutoHugging;

        public ButtonWidget()
        {
            Widgets = (_border, _icon, _label);
            Gestures.Add(new DefaultButtonGesture(this) { Click = OnClick });
        }

        public Action? ClickAction { get; set; }

        public string Text { get => _label.Text; set => Relabel(() => _label.Text = value); }
        public float FontSize { get => _label.FontSize; set => Relabel(() => _label.FontSize = value); }
        public IFont? Font { get => _label.Font; set => Relabel(() => _label.Font = value); }
        public RgbaColor TextColor { get => _label.TextColor; set => _label.TextColor = value; }
        public TextAlignment HorizontalTextAlignment { get => _label.HorizontalTextAlignment; set => _label.HorizontalTextAlignment = value; }

        public RgbaColor BorderFillColor { get => _border.FillColor; set => _border.FillColor = value; }
        public RgbaColor BorderStrokeColor { get => _border.StrokeColor; set => _border.StrokeColor = value; }
        public float BorderStrokeThickness { get => _border.StrokeThickness; set => _border.StrokeThickness = value; }
        public float BorderRadius { get => _border.Radius; set => _border.Radius = value; }

        public IImage? Icon
        {
            get => _icon.Image;
            set
            {
                _icon.Image = value;
                _icon.Visible = value != null;
            }
        }

        /// <summary>
        /// Size of the centred icon; left unset, the icon fills the button.
        /// </summary>
        public Vector2 IconSize
        {
            get => _iconSize;
            set
            {
                _iconSize = value;
                Layout();
            }
        }

        /// <summary>
        /// Insets the label from the edges; the background and the icon ignore it.
        /// </summary>
        public Thickness Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                Relabel(Layout);
            }
        }

        public string? StyleId
        {
            set => Styles.Apply(this, value);
        }

        public bool AnimateInteractions { get; set; }

        /// <summary>
        /// Sizes the button to its label plus the padding.
        /// </summary>
        public void Hug()
        {
            var (w, h) = _label.Measure(_label.Text);
            Size = (w + _padding.Left + _padding.Right, h + _padding.Top + _padding.Bottom);
        }

        protected override void OnLayout()
        {
            _border.Position = default;
            _border.Size = Size;
            _label.Position = (_padding.Left, _padding.Top);
            _label.Size = (Width - _padding.Left - _padding.Right, Height - _padding.Top - _padding.Bottom);
            var icon = _iconSize == default ? Size : _iconSize;
            _icon.Size = icon;
            _icon.Position = ((Width - icon.X) / 2, (Height - icon.Y) / 2);
        }

        private void Relabel(Action change)
        {
            change();
            if (AutoHugging)
            {
                Hug();
            }
        }

        private void OnClick()
        {
            Command.Fire();
            ClickAction?.Invoke();
        }
    }
}
