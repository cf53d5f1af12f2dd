/*
 * Coupon entry card that switches between an editable field with an Apply action and a read-only
 * field with a Remove action. User edits are reported through _onChange. The owner pushes state
 * back through SetCouponInfo, which sets the text and the red error line, and picks which callback
 * the shared OnActionPressed runs. The card's height follows its stack's height, and hidden rows
 * collapse out of the stack.
 */
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class CouponCodeWidget : OverflowWidget
{
    private readonly TextWidget _error;
    private readonly UniversalInputWidget _editableInput;
    private readonly UniversalInputWidget _readOnlyInput;

    private readonly Action _onChange;
    private readonly Action _onApply;
    private readonly Action _onRemove;

    /// <summary>
    /// SetCouponInfo sets this to _onApply, to _onRemove, or to null so that a press does nothing.
    /// It stays null until SetCouponInfo is first called.
    /// </summary>
    private Action _activeAction;
    private bool _blockOnChangeEvent;

    public string Code => _editableInput.Text;

    public bool Focused
    {
        set
        {
            // The caret is moved to the end of the current text before focusing, so typing
            // continues the existing code.
            var length = (_editableInput?.Text ?? string.Empty).Length;
            _editableInput.Selection = (length, length);
            _editableInput.Focused = value;
        }
    }

    public CouponCodeWidget(ImageRepository imageRepository, Action onChange, Action onApply, Action onRemove)
    {
        _onChange = onChange;
        _onApply = onApply;
        _onRemove = onRemove;
        var frame = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
            Radius = 6
        };
        _editableInput = new UniversalInputBuilder(imageRepository)
            .WithEditableInput()
            .WithTextChanged(OnTextChanged)
            .WithLabel("COUPON CODE")
            .WithHint("Enter your coupon code")
            .WithRightAction("-", OnActionPressed)
            .Build();
        _readOnlyInput = new UniversalInputBuilder(imageRepository)
            .WithReadOnlyInput()
            .WithLabel("COUPON CODE")
            .WithHint("Enter your coupon code")
            .WithRightAction("Remove", OnActionPressed)
            .Build();
        // Only one of the two inputs is visible at a time. The editable one shows unless an
        // applied coupon with a bonus id arrives.
        _readOnlyInput.Visible = false;
        _error = new TextWidget
        {
            Visible = false,
            TextColor = ImageRepository.ColorRed,
            FontSize = 12,
            HorizontalTextAlignment = TextAlignment.Start,
            Constraints =
            {
                Height = 22,
            }
        };
        var stack = new VerticalStackWidget
        {
            Padding = new Thickness(15, 8),
            CollapseInvisible = true,
            Widgets = new WidgetCollection(_readOnlyInput, _editableInput, _error),
            Constraints =
            {
                UseActualHeight = true,
            }
        };

        Widgets = new WidgetCollection(frame, stack);

        Constraints.UseActualHeight = true;
        stack.SizeValue.Subscribe(() =>
        {
            Height = stack.Height;
        });
    }

    private void OnActionPressed()
    {
        _activeAction?.Invoke();
    }

    private void OnTextChanged()
    {
        if (!_blockOnChangeEvent)
        {
            _onChange();
        }
    }

    public void SetCouponInfo(CouponInfo info)
    {
        // While the flag is set, a text-changed notification raised by these assignments does not
        // reach _onChange, so only user typing reports a change.
        _blockOnChangeEvent = true;
        _editableInput.Text = info.Code;
        _readOnlyInput.Text = info.Code;
        _blockOnChangeEvent = false;

        _error.Text = info.ErrorMessage;
        // The red stroke colour is set every time. Only its thickness decides whether it shows: 1
        // with an error message, 0 without.
        _editableInput.Background.BorderStrokeColor = ImageRepository.ColorRed;
        if (info.ErrorMessage.IsNotEmpty())
        {
            _editableInput.Background.BorderStrokeThickness = 1;
            _error.Visible = true;
        }
        else
        {
            _editableInput.Background.BorderStrokeThickness = 0;
            _error.Visible = false;
        }

        if (info.Applied)
        {
            _activeAction = _onRemove;
            _editableInput.RightActionText = "Remove";
            _editableInput.RightActionColor = ImageRepository.ColorRed;
            _readOnlyInput.RightActionText = "Remove";
            _readOnlyInput.RightActionColor = ImageRepository.ColorRed;
            // An applied coupon with a bonus id is shown in the read-only field. Without a bonus
            // id the editable field stays visible. In both cases the action offered is Remove.
            if (info.BonusId.IsNotEmpty())
            {
                _editableInput.Visible = false;
                _readOnlyInput.Visible = true;
            }
            else
            {
                _editableInput.Visible = true;
                _readOnlyInput.Visible = false;
            }
        }
        else
        {
            // With an empty field, Apply is greyed and does nothing. For example, the text "SAVE"
            // gives a blue Apply that calls _onApply.
            _activeAction = _editableInput.Text.IsEmpty() ? null : _onApply;
            _editableInput.RightActionText = "Apply";
            _editableInput.RightActionColor = info.Code.IsNotEmpty()
                ? ImageRepository.ColorBlueMain
                : ImageRepository.ColorBlackText40;
            _editableInput.Visible = true;
            _readOnlyInput.Visible = false;
        }
    }
}
