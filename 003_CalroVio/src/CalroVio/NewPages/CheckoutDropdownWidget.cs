/*
 * A tappable dropdown field for checkout forms: a small caption above a rounded button that shows
 * either the chosen value or a placeholder, with a down arrow at its right. Tapping the button
 * fires the public Command, and the owner writes the chosen value back through Text. Text is
 * stored in a bindable value whose subscription switches between the value text and the
 * placeholder. The two text widgets share one spot, and only one of them is visible at a time.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class CheckoutDropdownWidget : OverflowWidget
    {
        public string Label
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public string Hint
        {
            get => _hint.Text;
            set => _hint.Text = value;
        }

        /// <summary>
        /// Reads and writes the bindable value rather than a text widget, so every assignment goes
        /// through UpdateText.
        /// </summary>
        public string Text
        {
            get => _value.Value;
            set => _value.Value = value;
        }

        private readonly TextWidget _label;
        private readonly TextWidget _hint;
        /// <summary>
        /// Occupies the same area as _hint (left 10, right 40, top 22). The right inset of 40 keeps
        /// the text clear of the 20-wide arrow placed 10 from the right edge.
        /// </summary>
        private readonly TextWidget _text;

        private readonly BindableValue<string> _value = new BindableValue<string>();

        public readonly BindableCallback Command = new BindableCallback();

        public CheckoutDropdownWidget(ImageRepository imageRepository)
        {
            _label = new TextWidget
            {
                TextColor = ImageRepository.Color7d8d97,
                FontSize = 12,
                Font = imageRepository.OpenSans600,
                HorizontalTextAlignment = TextAlignment.Begin,
                VerticalTextAlignment = TextAlignment.Begin
            };
            _label.Constraints.Top = 0;
            _label.Constraints.Height = 20;

            var bg = new ButtonWidget
            {
                BorderRadius = 6,
                BorderFillColor = ImageRepository.ColorBlue_f2f5fa
            };
            bg.Constraints.Top = 22;
            // A tap anywhere on the rounded background is forwarded to Command, so subscribers of
            // Command receive it.
            bg.Command.Add(Command.Fire);

            var image = new ImageWidget
            {
                Image = imageRepository.GetImage("arrow_down.png")
            };
            image.Constraints.Size = (20, 20);
            image.Constraints.Right = 10;
            image.Constraints.Bottom = 14;

            _hint = new TextWidget
            {
                TextColor = ImageRepository.ColorBlackText40,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
                HorizontalTextAlignment = TextAlignment.Begin,
                Ellipsize = true
            };
            _hint.Constraints.Left = 10;
            _hint.Constraints.Right = 40;
            _hint.Constraints.Top = 22;

            _text = new TextWidget
            {
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
                HorizontalTextAlignment = TextAlignment.Begin,
                Ellipsize = true
            };
            _text.Constraints.Left = 10;
            _text.Constraints.Right = 40;
            _text.Constraints.Top = 22;

            Widgets = new WidgetCollection { bg, image, _label, _hint, _text };

            // Fixed height of 68: the caption takes the top 20, and the button begins at 22.
            Constraints.Height = 68;

            // Every change of Text now runs UpdateText.
            _value.Subscribe(UpdateText);
        }

        private void UpdateText()
        {
            // Null means nothing is chosen and shows the hint. An empty string counts as a value,
            // so it hides the hint and shows an empty field. On null the old text stays in _text,
            // but it is hidden.
            if (_value.Value != null)
            {
                _text.Text = _value.Value;
                _text.Visible = true;
                _hint.Visible = false;
            }
            else
            {
                _text.Visible = false;
                _hint.Visible = true;
            }
        }
    }
}
