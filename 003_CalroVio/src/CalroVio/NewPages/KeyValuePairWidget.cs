/*
 * Shows a grey "label: " followed by a darker value in a left-pinned horizontal stack. Both texts
 * hug their content, so the value starts right after the label.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class KeyValuePairWidget : OverflowWidget
    {
        private readonly TextWidget _label;
        private readonly TextWidget _value;

        /// <summary>
        /// Write-only; appends ": ", so "ISBN13" displays as "ISBN13: ".
        /// </summary>
        public string LabelText { set => _label.Text = value + ": "; }

        public string ValueText { get => _value.Text; set => _value.Text = value; }

        public KeyValuePairWidget()
        {
            _label = new TextWidget
            {
                Text = ": ",
                HorizontalTextAlignment = TextAlignment.Begin,
                FontSize = 14,
                TextColor = ImageRepository.ColorBlackText40
            }.AutoHug();

            _value = new TextWidget
            {
                HorizontalTextAlignment = TextAlignment.Begin,
                FontSize = 14,
                TextColor = ImageRepository.ColorBlackText80
            }.AutoHug();

            var stack = new HorizontalStackWidget
            {
                Constraints = { Left = 0 },
                Widgets = { _label, _value }
            };
            Widgets = stack;
        }
    }
}
