/*
 * A modal list where the user picks one string, built on the popup base with a vertical stack
 * holding a header row and a scrolling list. SetItems rebuilds the rows; tapping one reports its
 * name through SelectItemAction and hides the popup. Scroll height follows the list's measured
 * height, capped at 500.
 */
using System.Collections.Generic;
using System.Linq;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class PopupChooseOneWithScrollWidget : PopupWidget3Base
{
    private readonly TextWidget _headerText;
    private readonly HorizontalGridWidget _headerHost;
    private readonly VerticalStackWidget _verticalStack;
    private readonly ScrollWidget _scroll;

    /// <summary>
    /// Called with the chosen row's name before the popup hides.
    /// </summary>
    public System.Action<string> SelectItemAction;
    public string Header
    {
        get => _headerText.Text;
        set => _headerText.Text = value;
    }

    /// <summary>
    /// Maps each row's name to its text, so HilightItem can recolor rows without rebuilding them.
    /// </summary>
    private readonly Dictionary<string, TextWidget> _texts;
    /// <summary>
    /// Hands one stack to the base constructor and also out to the caller, so the constructor body
    /// can set it up after the base has it.
    /// </summary>
    private static VerticalStackWidget CreateFG(out VerticalStackWidget stack)
    {
        stack = new VerticalStackWidget();
        return stack;
    }

    public PopupChooseOneWithScrollWidget(ImageRepository imageRepository) : base(CreateFG(out var stack))
    {
        _headerText = new TextWidget { Font = imageRepository.OpenSans600, FontSize = 17, TextColor = ImageRepository.ColorBlackText80, HorizontalTextAlignment = TextAlignment.Begin };
        var close = new ButtonWidget { Text = "Close", TextColor = ImageRepository.ColorBlueMain, FontSize = 16, Constraints = { Width = 60 }, ClickAction = OnClose };
        _headerHost = new HorizontalGridWidget { Constraints = { Height = 47, Left = 5 }, Widgets = (_headerText, close) };
        _verticalStack = new VerticalStackWidget();
        _scroll = new ScrollWidget { Content = _verticalStack };
        _texts = new();
        stack.Padding = 10;
        stack.Constraints.LeftRight = 20;
        stack.Widgets = (_headerHost, _scroll);
        // Each time the list's size changes, the scroll area's height is recomputed.
        _verticalStack.SizeValue.Subscribe(UpdateScrollHeight);
        // Hidden until its dropdown opens it.
        Visible = false;
    }

    private void OnClose()
    {
        Visible = false;
    }

    private void OnSelectItem(string name)
    {
        SelectItemAction?.Invoke(name);
        OnClose();
    }

    public void SetItems(IReadOnlyList<string> value)
    {
        // Every name starts unselected.
        SetItems(value.Select(it => (it, false)).ToList());    
    }

    public void SetItems(IReadOnlyList<(string name, bool selected)> value)
    {
        // Clearing the map and replacing the stack's list each time means no row from an earlier
        // call survives.
        _texts.Clear();
           
        var items = new List<AWidget>();
        var firstWas = false;
        foreach (var (name,selected ) in value)
        {
            // A separator goes before each row after the first, so n rows get n - 1 separators.
            if (firstWas)
            {
                items.Add(new BorderWidget
                {
                    Constraints =
                    {
                        Height = 1,
                        LeftRight = 5
                    },
                    FillColor = ImageRepository.ColorBlueSecondary
                });
            }
            firstWas = true;

            var text = new TextWidget
            {
                Text = name,
                TextColor = selected? ImageRepository.ColorBlueMain : ImageRepository.ColorBlackText80,
                Multiline = true,
                HorizontalTextAlignment = TextAlignment.Begin,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                Constraints =
                {
                    UseActualHeight = true
                }
            };
            text.AutoWrap();
            
            var overflow = new OverflowWidget
            {
                Constraints =
                {
                    Height = 47,
                    Left = 5,
                },
                Widgets = ( new ButtonWidget
                    {
                        ClickAction = () =>
                        {
                            OnSelectItem(name);
                        }
                    },
                    text
                )
            };
            
            // With duplicate names, a later row overwrites the earlier entry, so only that later
            // row is recolored by HilightItem.
            _texts[name] = text;
            items.Add(overflow);
        }
        _verticalStack.Widgets = items.ToImmutableList();
    }

    internal void HilightItem(string text)
    {
        foreach (var (name, textWidget) in _texts)
        {
            // Exactly the rows whose name equals the argument turn blue; all others go back to the
            // normal text color.
            textWidget.TextColor = name == text ? ImageRepository.ColorBlueMain : ImageRepository.ColorBlackText80;
        }

    }
    
    private void UpdateScrollHeight()
    {
        // A list measuring 383 gives a 383-tall scroll; one measuring 575 gives 500, and the rest
        // is reached by scrolling.
        _scroll.Constraints.Height = System.Math.Min(_verticalStack.Height, 500);
    }
}
