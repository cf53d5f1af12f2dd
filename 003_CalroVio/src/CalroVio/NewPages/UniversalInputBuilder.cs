/*
 * Collects settings through chained calls and then assembles a rounded input box. The box holds
 * either an editable text field or read-only text with an optional hint, optionally followed by a
 * down arrow or a right-hand text button, with an optional label above. Build gives the widget
 * getter and setter closures over whichever text element it made, and assigns fixed Ids that
 * UniversalInputWidget looks up later. Build also remembers the widget it returned, which the
 * password toggle relies on.
 */
using System;
using Widgets.Core;
using Widgets.Ext;
using static CalroVio.NewPages.ImageRepository;

namespace CalroVio.NewPages;

internal class UniversalInputBuilder
{
    private string? _labelText;
    private string? _hintText;
    /// <summary>
    /// Read-only is the default; only WithEditableInput or UsePasswordMode produce a text field.
    /// </summary>
    private bool _isReadonlyInput = true;
    private Action? _onTextChanged;
    /// <summary>
    /// The default tuple has a null Action, which Build treats as no right button.
    /// </summary>
    private (Action? Action, string Text, RgbaColor Color) _rightAction;
    private Action? _arrowAction;
    private TextInputWidget.InputTypes _inputType;
    private readonly ImageRepository _imageRepository;

    private UniversalInputWidget? _result;
    
    public UniversalInputBuilder(ImageRepository imageRepository)
    {
        _imageRepository = imageRepository;
    }

    public UniversalInputBuilder WithLabel(string value)
    {
        _labelText = value;
        return this;
    }

    public UniversalInputBuilder WithHint(string value)
    {
        _hintText = value;
        return this;
    }

    public UniversalInputBuilder WithEditableInput()
    {
        _isReadonlyInput = false;
        return this;
    }    
    
    public UniversalInputBuilder WithReadOnlyInput()
    {
        _isReadonlyInput = true;
        return this;
    }

    public UniversalInputBuilder WithTextChanged(Action onTextChanged)
    {
        _onTextChanged = onTextChanged;
        return this;
    }

    public UniversalInputBuilder WithRightAction(string label, Action action)
    {
        return WithRightAction(label, ColorBlueMain, action);
    }

    public UniversalInputBuilder WithRightAction(string label, RgbaColor color, Action action)
    {
        // Clearing the arrow here, together with Build preferring the arrow, means whichever of
        // this and WithArrowDown was called last takes effect.
        _rightAction = (action, label, color);
        _arrowAction = null;
        return this;
    }

    public UniversalInputBuilder WithArrowDown(Action action)
    {
        _arrowAction = action;
        return this;
    }

    internal UniversalInputBuilder WithInputType(TextInputWidget.InputTypes inputType)
    {
        _inputType = inputType;
        return this;
    }

    /// <summary>
    /// The toggle reads _result, so Build must run before the button is tapped. The field starts as
    /// TextPassword, so the first tap switches it to Text and relabels the button Hide; the next
    /// tap switches back and shows Show.
    /// </summary>
    internal UniversalInputBuilder UsePasswordMode()
    {
        return WithInputType(TextInputWidget.InputTypes.TextPassword)
            .WithEditableInput()
            .WithRightAction("Show", () =>
            {
                var widget = _result!;
                if (widget.InputType == TextInputWidget.InputTypes.Text)
                {
                    widget.InputType = TextInputWidget.InputTypes.TextPassword;
                    widget.RightActionText = "Show";
                }
                else
                {
                    widget.InputType = TextInputWidget.InputTypes.Text;
                    widget.RightActionText = "Hide";
                }
            });
    }

    public UniversalInputWidget Build()
    {
        AWidget? input = null;
        Func<string> getText;
        Action<string> setText;
        // Only the editable branch uses the text-changed callback and the input type, and it
        // passes the hint to the field itself; the read-only branch needs a separate hint widget.
        if (!_isReadonlyInput)
        {
            var textInput = new TextInputWidget
            {
                Id = "MainInput",
                TextColor = ColorBlackText80,
                Hint = _hintText,
                InputType = _inputType,
                FontSize = 16,
                Font = _imageRepository.OpenSans400
            };
            
            getText = () => textInput.Text;
            setText = it => textInput.Text = it;
            input = textInput;
            
            // Subscribes through the field's TextValue, so the callback runs on each change of its
            // text.
            if (_onTextChanged != null)
                textInput.TextValue.SubscribeToChanges(_onTextChanged);
        }
        else
        {
            var text = new TextWidget
            {
                Id = "ReadOnlyInput",
                TextColor = ColorBlackText80,
                FontSize = 16,
                Font = _imageRepository.OpenSans400,
                HorizontalTextAlignment = TextAlignment.Left,
                Ellipsize = true
            };

            if (string.IsNullOrEmpty(_hintText))
            {
                getText = () => text.Text;
                setText = s => text.Text = s;
                input = text;
            }
            else
            {
                var hint = new TextWidget
                {
                    Text = _hintText,
                    TextColor = ColorBlackText40,
                    FontSize = 16,
                    Font = _imageRepository.OpenSans400,
                    HorizontalTextAlignment = TextAlignment.Left,
                    Ellipsize = true
                };

                getText = () => text.Text;
                // Hides the hint whenever the text is set to a non-empty value and shows it again
                // for null or empty; before the first set, the hint is left as created.
                setText = s =>
                {
                    text.Text = s;
                    hint.Visible = string.IsNullOrEmpty(s);
                };
                
                // The hint is listed before the text so both occupy the same box.
                input = new OverflowWidget
                {
                    Widgets = (hint, text)
                };
            }
        }

        AWidget withTouch;
        // With an arrow, the right action is ignored and the whole row, input included, is
        // tappable.
        if (_arrowAction != null)
        {
            var arrowDownImage = new ImageWidget
            {
                Image = _imageRepository.GetImage("arrow_down.png"),
                Constraints = { Size = (20f, 20f) },
            };

            var arrowGrid = new HorizontalGridWidget
            {
                Spacing = 10,
                Widgets = (input, arrowDownImage)
            };
            arrowGrid.Gestures.Add(new DefaultButtonGesture(arrowGrid) { Click = _arrowAction });
            withTouch = arrowGrid;
        }
        else if (_rightAction.Action != null)
        {
            // A 70-unit, right-aligned button whose Id lets UniversalInputWidget change its text
            // and color later.
            var rightActionButton = new ButtonWidget
            {
                Id = "RightActionButton",
                Text = _rightAction.Text,
                TextColor = _rightAction.Color,
                HorizontalTextAlignment = TextAlignment.Right,
                Command = { _rightAction.Action },
                Constraints = { Width = 70 }
            };
            
            withTouch = new HorizontalGridWidget
            {
                Spacing = 10,
                Widgets = (input, rightActionButton)
            };
        }
        else withTouch = input;

        // Insets the row by 10 units on both sides inside the background.
        withTouch.Constraints.LeftRight = 10;
        
        // The Background Id lets callers reach this rounded fill through
        // UniversalInputWidget.Background.
        var background = new ButtonWidget
        {
            Id = "Background",
            BorderRadius = 6,
            BorderFillColor = ColorBlue_f2f5fa
        };
        
        var overflow = new OverflowWidget
        {
            Widgets = (background, withTouch)
        };
        
        var result = new UniversalInputWidget(getText, setText);
        if (!string.IsNullOrEmpty(_labelText))
        {
            var labelWidget = new TextWidget
            {
                Text = _labelText,
                TextColor = Color7d8d97,
                FontSize = 12,
                Font = _imageRepository.OpenSans600,
                HorizontalTextAlignment = TextAlignment.Left,
                VerticalTextAlignment = TextAlignment.Left,
                Constraints = {Top = 0, Height = 20}
            };
            
            // The label takes the top 20 units and the box starts at 22, so the 68-unit total
            // leaves 46, the same box height as without a label.
            overflow.Constraints.Top = 22f;
            result.Constraints.Height = 68f;
            result.Widgets = (labelWidget, overflow);
        }
        else
        {
            result.Constraints.Height = 46f;
            result.Widgets = overflow;
        }

        // Each Build replaces the remembered widget, so the password toggle acts on the most
        // recently built one.
        _result = result;
        return result;
    }
}
