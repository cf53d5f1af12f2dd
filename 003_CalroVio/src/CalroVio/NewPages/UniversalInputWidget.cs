/*
 * Wraps a built input so callers can read and set its text through the closures Build supplied,
 * whichever text widget backs it. The other properties find children by the Ids Build assigned,
 * searching again on every use. When a child is absent, as for read-only inputs or inputs without
 * a right button, the setters do nothing.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class UniversalInputWidget : OverflowWidget
{
    private readonly Func<string> _getInputText;
    private readonly Action<string> _setInputText;
    
    private TextInputWidget? InputWidget => WidgetUtils.FindById<TextInputWidget>(this, "MainInput");
    private ButtonWidget? RightActionButton => WidgetUtils.FindById<ButtonWidget>(this, "RightActionButton");
    public ButtonWidget? Background => WidgetUtils.FindById<ButtonWidget>(this, "Background");

    public string Text
    {
        get => _getInputText();
        set => _setInputText(value);
    }

    public bool Focused
    {
        set
        {
            if (InputWidget != null)
                InputWidget.Focused = value;
        }
    }

    public (int, int) Selection
    {
        set
        {
            if (InputWidget != null)
                InputWidget.Selection = value;
        }
    }

    public TextInputWidget.InputTypes InputType
    {
        // Falls back to Text when there is no editable field, e.g. for read-only inputs.
        get => InputWidget?.InputType ?? TextInputWidget.InputTypes.Text;
        set
        {
            if (InputWidget != null)
                InputWidget.InputType = value;
        }
    }

    public string RightActionText
    {
        set
        {
            if (RightActionButton != null)
                RightActionButton.Text = value;
        }
    }

    public RgbaColor RightActionColor
    {
        set
        {
            if (RightActionButton != null)
                RightActionButton.TextColor = value;
        }
    }

    public UniversalInputWidget(Func<string> getInputText, Action<string> setInputText)
    {
        _getInputText = getInputText;
        _setInputText = setInputText;
    }

    public void SetTextColor(RgbaColor color)
    {
        // Only the read-only text carries this Id, so editable inputs keep their color.
        var text = WidgetUtils.FindById<TextWidget>(this, "ReadOnlyInput");
        if (text != null) text.TextColor = color;
    }
}
