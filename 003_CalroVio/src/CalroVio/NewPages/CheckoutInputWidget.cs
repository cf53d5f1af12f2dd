/*
 * A labelled text entry field for checkout forms: a small caption above a rounded filled box with
 * a text input on top of it. Every public property forwards straight to the inner input or the
 * caption, and the input's bindable text and focus values are exposed for owners that need to
 * observe them. Unlike the dropdown field, the placeholder here is the input's own Hint rather
 * than a separate text widget.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class CheckoutInputWidget : OverflowWidget
    {
        public string Label
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public string Hint
        {
            get => _input.Hint;
            set => _input.Hint = value;
        }

        public TextInputWidget.InputTypes InputType
        {
            get => _input.InputType;
            set => _input.InputType = value;
        }

        public string Text
        {
            get => _input.Text;
            set => _input.Text = value;
        }

        /// <summary>
        /// Exposes the input's text bindable so owners can subscribe to its changes.
        /// </summary>
        public BindableValue<string> TextValue => _input.TextValue;

        public bool Focused
        {
            get => _input.Focused;
            set => _input.Focused = value;
        }

        public BindableValue<bool> FocusedValue => _input.FocusedValue;

        private readonly TextWidget _label;
        private readonly TextInputWidget _input;

        public CheckoutInputWidget(ImageRepository imageRepository)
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

            var bg = new BorderWidget
            {
                Radius = 6,
                FillColor = ImageRepository.ColorBlue_f2f5fa
            };
            bg.Constraints.Top = 22;
            _input = new TextInputWidget
            {
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = imageRepository.OpenSans400,
            };
            // Inset 10 on both sides so the text stays inside the rounded box, which starts at the
            // same top offset of 22.
            _input.Constraints.LeftRight = 10;
            _input.Constraints.Top = 22;

            Widgets = new WidgetCollection { bg, _label, _input };

            // Same height of 68 and offset of 22 as CheckoutDropdownWidget, so the two field types
            // line up in a form.
            Constraints.Height = 68;
        }
    }
}
