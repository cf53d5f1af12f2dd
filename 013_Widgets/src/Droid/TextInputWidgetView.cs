using System;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace Widgets.Droid
{
    /// <summary>
    /// The native editor of a TextInputWidget. Text and focus go both ways: edits and focus changes
    /// are written into the widget, and the widget's text, focus, input type and selection are
    /// followed. The looks are read when the widget is bound. The editor draws no background or
    /// padding of its own, since the widgets around it draw the field.
    /// </summary>
    class TextInputWidgetView : EditText, IWidgetView
    {
        private readonly ViewFactory _factory;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly TwoWayBinding<TextInputWidget, string> _text;
        private readonly TwoWayBinding<TextInputWidget, bool> _focused;

        public readonly BindableValue<TextInputWidget> WidgetValue = new BindableValue<TextInputWidget>(null!);

        public AWidget Widget { get => WidgetValue.Value; set => WidgetValue.Value = (TextInputWidget)value; }

        public TextInputWidgetView(ViewFactory factory)
            : base(factory.Context)
        {
            _factory = factory;
            LayoutParameters = new FrameLayout.LayoutParams(0, 0);
            SetBackgroundColor(Color.Transparent);
            SetPadding(0, 0, 0, 0);
            // Setting the same text again would move the cursor, so only a different text is set.
            _text = new TwoWayBinding<TextInputWidget, string>(WidgetValue, w => w.TextValue, text =>
            {
                if (Text != text)
                {
                    Text = text;
                }
            });
            _focused = new TwoWayBinding<TextInputWidget, bool>(WidgetValue, w => w.FocusedValue, focused =>
            {
                if (focused)
                {
                    RequestFocus();
                }
                else
                {
                    ClearFocus();
                }
            });
            TextChanged += (_, _) => _text.SetValueFromView(Text ?? "");
            FocusChange += (_, e) => _focused.SetValueFromView(e.HasFocus);
            // Bound after the text, so a new widget's selection is set within its own text.
            WidgetValue.Changed += OnWidgetChanged;
        }

        private void OnWidgetChanged()
        {
            _disposables.Clear();
            var widget = WidgetValue.Value;
            if (widget == null)
            {
                return;
            }

            this.BasicSubscriptions(widget, _factory, _disposables);
            Hint = widget.Hint;
            SetTextColor(widget.TextColor.ToAndroidColor());
            // Pixels, so the view applies no scaling of its own.
            SetTextSize(Android.Util.ComplexUnitType.Px, widget.FontSize * _factory.Density);
            SetTypeface((widget.Font as Font)?.Typeface, TypefaceStyle.Normal);
            Gravity = GravityFlags.CenterVertical | widget.HorizontalTextAlignment switch
            {
                TextAlignment.Center => GravityFlags.CenterHorizontal,
                TextAlignment.Far => GravityFlags.Right,
                _ => GravityFlags.Left,
            };
            widget.InputTypeValue.Subscribe(type => InputType = type switch
            {
                TextInputWidget.InputTypes.TextPassword => InputTypes.ClassText | InputTypes.TextVariationPassword,
                TextInputWidget.InputTypes.Email => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                TextInputWidget.InputTypes.Phone => InputTypes.ClassPhone,
                TextInputWidget.InputTypes.Decimal => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
                _ => InputTypes.ClassText,
            }, _disposables);
            // A selection past the end of the text would throw, so it is cut to the text.
            widget.SelectionValue.Subscribe(s =>
            {
                var length = Text?.Length ?? 0;
                SetSelection(Math.Min(s.Start, length), Math.Min(s.End, length));
            }, _disposables);
        }
    }
}
