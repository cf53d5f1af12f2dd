/*
 * Stepper with minus and plus buttons on either side of a centre decimal text field. The buttons
 * never change Number themselves. They raise Decreasing or Increasing only when CanDecrease or
 * CanIncrease allows it, and Number changes only through its setter. Typed text is reported as a
 * raw string through TextChanged when the field loses focus, and then the field is reset to show
 * Number. The two Can flags also recolour their buttons through subscriptions.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class NumberInputWidget : OverflowWidget
{
    public bool CanIncrease
    {
        get => _canIncreaseValue.Value;
        set => _canIncreaseValue.Value = value;
    }

    public bool CanDecrease
    {
        get => _canDecreaseValue.Value;
        set => _canDecreaseValue.Value = value;
    }

    /// <summary>
    /// Setting Number rewrites the field text, so it also replaces anything typed but not yet
    /// reported.
    /// </summary>
    public int Number
    {
        get => _number;
        set
        {
            _number = value;
            _input.Text = _number.ToString();
        }
    }

    public event Action Increasing;
    public event Action Decreasing;
    public event Action<string> TextChanged;

    private readonly TextInputWidget _input;
    private readonly BorderWidget _frame;
    private readonly BindableValue<bool> _canIncreaseValue = new BindableValue<bool>(false);
    private readonly BindableValue<bool> _canDecreaseValue = new BindableValue<bool>(false);
    /// <summary>
    /// This is set when the field gains focus, so a later focus loss reports text only if an edit
    /// session actually began.
    /// </summary>
    private bool _editing = false;
    private int _number;

    public NumberInputWidget()
    {
        var frame = new BorderWidget
        {
            StrokeColor = 0xF2F2F2FFu,
            StrokeThickness = 2,
            Radius = 4
        };
        var decreaseButton = new ButtonWidget
        {
            Text = "−",
            TextColor = ImageRepository.ColorBlueMain,
            FontSize = 28,
            BorderFillColor = ImageRepository.ColorBlue_f2f5fa,
            BorderRadius = 4,
            Constraints =
            {
                Left = 0,
                Width = 48
            },
            AnimateInteractions = true
        }.OnClick(OnDecreaseCommand);

        var increaseButton = new ButtonWidget
        {
            Text = "+",
            TextColor = ImageRepository.ColorBlueMain,
            FontSize = 28,
            BorderFillColor = ImageRepository.ColorBlue_f2f5fa,
            BorderRadius = 4,
            Constraints =
            {
                Right = 0,
                Width = 48
            },
            AnimateInteractions = true
        }.OnClick(OnIncreaseCommand);

        // The centre layers are inset 46 on each side, which overlaps each 48-wide button by 2.
        // The white background is inset a further 2 at the top and bottom, so the grey lightFrame
        // beneath it shows as a thin border.
        var lightFrame = new BorderWidget
        {
            FillColor = 0xF2F2F2FFu,
            Constraints =
            {
                LeftRight = 46
            }
        };
        var background = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
            Constraints =
            {
                TopBottom = 2,
                LeftRight = 46
            }
        };

        _frame = new BorderWidget
        {
            Visible = false,
            StrokeColor = ImageRepository.ColorBlueMain,
            StrokeThickness = 2,
            Constraints =
            {
                LeftRight = 46
            }
        };

        _input = new TextInputWidget
        {
            FontSize = 16,
            InputType = TextInputWidget.InputTypes.Decimal,
            Constraints =
            {
                TopBottom = 2,
                LeftRight = 46
            },
            HorizontalTextAlignment = TextAlignment.Center
        }.OnFocusedChanged(OnFocusedChanged);

        Widgets = new WidgetCollection(frame,
                                       decreaseButton,
                                       increaseButton,
                                       new WidgetCollection(
                                           lightFrame,
                                           background,
                                           _frame,
                                           _input
                                       ));

        // An enabled button gets blue text and the tinted fill. A disabled one gets grey text and
        // a grey fill.
        _canIncreaseValue.Subscribe((yes) =>
        {
            increaseButton.TextColor = yes ? ImageRepository.ColorBlueMain : ImageRepository.ColorBlackText40;
            increaseButton.BorderFillColor = yes ? ImageRepository.ColorBlue_f2f5fa : 0xF2F2F2FFu;
        });

        _canDecreaseValue.Subscribe((yes) =>
        {
            decreaseButton.TextColor = yes ? ImageRepository.ColorBlueMain : ImageRepository.ColorBlackText40;
            decreaseButton.BorderFillColor = yes ? ImageRepository.ColorBlue_f2f5fa : 0xF2F2F2FFu;
        });
    }

    /// <summary>
    /// Presses on a disabled button are ignored and raise no event.
    /// </summary>
    private void OnDecreaseCommand()
    {
        if (CanDecrease)
        {
            Decreasing?.Invoke();
        }
    }

    private void OnIncreaseCommand()
    {
        if (CanIncrease)
        {
            Increasing?.Invoke();
        }
    }

    private void OnFocusedChanged(bool focused)
    {
        _frame.Visible = focused;
        if (focused)
        {
            _editing = true;
        }
        else
        {
            // The order matters here: TextChanged sees the typed text first, and then the field is
            // reset to _number. If the handler set Number, the new value shows. Otherwise the edit
            // is dropped. Example: Number is 3, the user types 7 and leaves the field. The handler
            // gets "7", and the field shows 7 only if the handler assigned Number = 7; otherwise
            // it shows 3.
            if (_editing)
            {
                TextChanged?.Invoke(_input.Text);
                _input.Text = _number.ToString();
            }
            _editing = false;
        }
    }
}
