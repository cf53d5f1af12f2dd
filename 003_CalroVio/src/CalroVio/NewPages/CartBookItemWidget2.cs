/*
 * Renders one cart line for a book (cover, title, ISBN, price, a quantity input, a remove button
 * and an optional significant-wear checkbox) and turns user input into calls on the cart page
 * controller. SetCartItem copies a CartItemViewModel into the child widgets and keeps it in _vm.
 * Every input handler reads the ISBN and the current quantity from that stored model, so a model
 * must be set before input arrives. The widget never edits the model itself: it reports requests
 * to Listener and shows new values when it is handed a new model through SetCartItem.
 */
using System;
using System.Collections.Generic;
using Widgets.Core;
using Widgets.Ext;
using Misalio.Core.Services;
using Utils;

namespace CalroVio.NewPages;

class CartBookItemWidget2 : VerticalStackBorderWidget
{
    /// <summary>
    /// Null while no model is set; SetCartItem(null) also sets it back to null.
    /// </summary>
    public ISBN13 ISBN13 => _vm?.ISBN13;
    public required CartPageController Listener { get; init; }

    public required Action<AWidget> ShowConditionGuidelinePopup { get; init; }
    private readonly ImageWithAutoLoadWidget _image;
    private readonly TextWidget _title, _price, _isbn;
    private readonly NumberInputWidget _quantity;
    private readonly HorizontalStackWidget _checkboxLine;
    private readonly HorizontalCheckboxImageLabelWidget _significantWear;
    /// <summary>
    /// Last model given to SetCartItem, and the source of the ISBN and quantity for every
    /// controller call.
    /// </summary>
    private CartItemViewModel _vm;

    public CartBookItemWidget2(ImageRepository imageRepository)
    {
        // Image
        _image = new ImageWithAutoLoadWidget(imageRepository)
        {
            Constraints =
            {
                Width = 69 // To fix the issue where image doesn't have any width in cart, the correct width should be 69px
            },
            ImageAlignment = ImageAlignment.Fit
        };

        // Title Label
        _title = new TextWidget
        {
            Constraints =
            {
                Height = 22,
                Left = 0,
                Right = 46,
                Top = 0
            },
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Start,
            Ellipsize = true,
            StyleId = "bold",
            FontSize = 16
        };

        // Trash Button
        var removeButton = new ButtonWidget
            {
                Icon = imageRepository.GetImage("trash_2_outline_48pt.png"),
                Constraints =
                {
                    Size = (24, 24),
                    Top = 0,
                    Right = 0
                },
                ClickAction = () => Listener?.RemoveBook(_vm.ISBN13)
            };

        // ISBN
        var isbnLabel = new TextWidget
        {
            Text = "ISBN-13: ",
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 14,
            TextColor = ImageRepository.ColorBlackText40,
        };
        isbnLabel.AutoHug();
        _isbn = new TextWidget
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 14,
            TextColor = ImageRepository.ColorBlackText80
        };
        _isbn.AutoHug();
        var isbnWithLabel = new HorizontalStackWidget
        {
            Constraints =
            {
                Left = 0,
                Top = 24,
                Height = 20
            },
            Widgets = (isbnLabel, _isbn)
        };


        // Quantity
        _quantity = new NumberInputWidget
        {
            Number = 1,
            Constraints =
            {
                Size = (145, 42),
                Right = 0,
                Bottom = 0
            }
        };


        // Price
        _price = new TextWidget
        {
            Constraints =
            {
                Left = 0,
                Bottom = 0,
                Height = 42,
                Width = 100
            },
            HorizontalTextAlignment = TextAlignment.Start,
            StyleId = "semi-bold",
            FontSize = 18
        };

        // Each child is placed by its own constraints inside this overlapping grid. The title sits
        // at the top with Right = 46, which keeps it clear of the 24-pixel trash button at the
        // top-right. The ISBN row sits at Top 24, just below the 22-pixel title. Price and
        // quantity share the bottom edge at height 42, on the left and on the right.
        var overflowGrid = new OverflowWidget
        {
            Widgets = [_price, _title, isbnWithLabel, removeButton, _quantity]
        };
        // Fixed 97-pixel row holding the 69-pixel-wide cover and the overlapping grid, 8 pixels
        // apart.
        var hstack = new HorizontalGridWidget
        {
            Constraints =
            {
                Height = 97
            },
            Spacing = 8,
            Widgets = [_image, overflowGrid]
        };


        // With AutoToggle off, a click goes to the controller through the Toggling handler, and
        // the box's checked state is set from the model in SetCartItem.
        _significantWear = new HorizontalCheckboxImageLabelWidget(imageRepository)
        {
            AutoToggle = false,
            Spacing = 6,
            FontSize = 14,
            Text = "Significant wear"
        };
        _significantWear.Toggling += OnSignificantWearToggling;
        var helpIcon = new ButtonWidget
        {
            Icon = imageRepository.GetImage("what_is_isbn_question.png"),
            Constraints =
            {
                Size = (20, 20)
            }
        };
        // Passes the help icon widget itself to the popup callback; nothing happens if the
        // callback is unset.
        helpIcon.Command.Subscribe(() => ShowConditionGuidelinePopup?.Invoke(helpIcon));
        _checkboxLine = new HorizontalStackWidget
        {
            Constraints =
            {
                Height = 20,
                Left = 0,
                UseActualWidth = true
            },
            Spacing = 2,
            Widgets = [_significantWear, helpIcon]
        };

        Border.FillColor = (255, 255, 255);
        Border.Radius = 6;
        Stack.Padding = (15, 16);
        Stack.Spacing = 16;
        // When SetCartItem hides the checkbox line, it takes no space in the stack.
        Stack.CollapseInvisible = true;
        Stack.Widgets = [hstack, _checkboxLine];

        // Connect events
        _quantity.TextChanged += OnTextChanged;
        // Arrow presses and typed text all end up in Listener.ChangeQuantity.
        _quantity.Increasing += OnIncreasing;
        _quantity.Decreasing += OnDecreasing;
    }

    private void OnSignificantWearToggling()
    {
        // Sends whatever Checked.Value holds at the moment Toggling fires.
        Listener?.ChangeSignificantWear(_vm.ISBN13, _significantWear.Checked.Value);
    }

    public void SetCartItem(CartItemViewModel vm)
    {
        // Stored before the null check, so a null model also clears ISBN13 while the child widgets
        // keep showing the previous item.
        _vm = vm;
        if (vm == null)
        {
            return;
        }
        _title.Text = vm.Desc.Title;
        _isbn.Text = vm.ISBN13.Value;
        _quantity.Number = vm.Quantity;
        _quantity.CanIncrease = vm.CanIncrease;
        _quantity.CanDecrease = vm.CanDecrease;
        _image.ImageUrl = vm.Desc.ImageUrl;
        // Hides the checkbox and help icon for items that can't be marked as worn.
        _checkboxLine.Visible = vm.IsSignificantWearAllowed;
        _significantWear.Checked.Value = vm.IsSignificantWear;
        _price.Text = vm.Price.ToUsdString();
    }

    void OnIncreasing()
    {
        // The request is computed from the model, not from the input field: with Quantity 3 this
        // asks for 4. Limits reach the input only through CanIncrease and CanDecrease set in
        // SetCartItem.
        Listener?.ChangeQuantity(_vm.ISBN13, _vm.Quantity + 1);
    }

    void OnDecreasing()
    {
        Listener?.ChangeQuantity(_vm.ISBN13, _vm.Quantity - 1);
    }

    void OnTextChanged(string text)
    {
        // Non-numeric text, such as an empty field or "abc", sends nothing, while "05" sends 5.
        // There is no range check here, so typed values like "0" or "-2" go to the controller as
        // they are.
        if (int.TryParse(text, out var quantity))
        {
            Listener?.ChangeQuantity(_vm.ISBN13, quantity);
        }
    }
}
