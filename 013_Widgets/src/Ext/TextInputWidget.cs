using Widgets.Core;

namespace Widgets.Ext
{
    /// <summary>
    /// An editable field, drawn by a native editor view. Text and focus go both ways: the view
    /// writes every edit into TextValue and its focus into FocusedValue, and follows what the model
    /// sets there and in InputTypeValue and SelectionValue. The other looks are read when bound.
    /// </summary>
    public class TextInputWidget : AWidget
    {
        public enum InputTypes
        {
            Text,
            Normal,
            TextPassword,
            Email,
            Phone,
            Decimal,
        }

        public readonly BindableValue<string> TextValue = new BindableValue<string>("");
        public readonly BindableValue<bool> FocusedValue = new BindableValue<bool>();
        public readonly BindableValue<InputTypes> InputTypeValue = new BindableValue<InputTypes>();
        public readonly BindableValue<(int Start, int End)> SelectionValue = new BindableValue<(int Start, int End)>();

        public string Text { get => TextValue.Value; set => TextValue.Value = value; }
        public bool Focused { get => FocusedValue.Value; set => FocusedValue.Value = value; }
        public InputTypes InputType { get => InputTypeValue.Value; set => InputTypeValue.Value = value; }
        public (int Start, int End) Selection { get => SelectionValue.Value; set => SelectionValue.Value = value; }

        public string? Hint { get; set; }
        public RgbaColor TextColor { get; set; } = new RgbaColor(0, 0, 0);
        public float FontSize { get; set; } = 14;
        public IFont? Font { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
    }
}
