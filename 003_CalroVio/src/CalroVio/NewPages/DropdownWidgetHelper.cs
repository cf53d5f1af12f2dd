/*
 * Pairs a CheckoutDropdownWidget with a PopupChooseOneWithScrollWidget. A tap on the dropdown
 * calls UnfocusAll, fills the popup from PopupItems, highlights the current text and makes the
 * popup visible. Choosing an item in the popup writes it into the dropdown text and then fires
 * Changed. Both widgets are exposed so the owner can place them in its own layout.
 */
using System;
using System.Collections.Generic;
using Widgets.Core;

namespace CalroVio.NewPages
{
    /// <summary>
    /// This is just a wrapper class that creates 2 widgets
    /// (dropdown + popup) and helps to connect them together.
    /// 
    /// This helper handles visibility of popup widget.
    ///  
    /// </summary>
    class DropdownWidgetHelper
    {
        private readonly CheckoutDropdownWidget _dropdown;
        private readonly PopupChooseOneWithScrollWidget _popup;

        public string Label
        {
            get => _dropdown.Label;
            set => _dropdown.Label = value;
        }

        public string Hint
        {
            get => _dropdown.Hint;
            set => _dropdown.Hint = value;
        }

        public string Text
        {
            get => _dropdown.Text;
            set => _dropdown.Text = value;
        }

        public string PopupHeader
        {
            get => _popup.Header;
            set => _popup.Header = value;
        }

        private IReadOnlyList<string> _items = Array.Empty<string>();

        public IReadOnlyList<string> PopupItems
        {
            get => _items;
            // Null becomes the shared empty array, so readers never get null.
            set => _items = value ?? Array.Empty<string>();
        }

        public CheckoutDropdownWidget DropdownWidget => _dropdown;
        public PopupChooseOneWithScrollWidget PopupWidget => _popup;

        /// <summary>
        /// Defaults to a no-op so ShowPopup can call it without a null check; owners replace it to
        /// drop focus from other fields.
        /// </summary>
        public Action UnfocusAll = () => { };
        public BindableCallback Changed = new();

        public DropdownWidgetHelper(ImageRepository imageRepository)
        {
            _dropdown = new CheckoutDropdownWidget(imageRepository);
            _dropdown.Command.Add(ShowPopup);

            _popup = new PopupChooseOneWithScrollWidget(imageRepository)
            {
                SelectItemAction = OnTextChanging
            };
        }

        /// <summary>
        /// The last list handed to the popup. It is compared by reference, so only assigning a
        /// different list instance repopulates the popup; changing the same list in place does not.
        /// </summary>
        private IReadOnlyList<string> _lastItems;
        private void ShowPopup()
        {
            UnfocusAll();

            if (_lastItems != _items)
            {
                _popup.SetItems(_items);
                _lastItems = _items;
            }

            // The highlight uses the dropdown's current text, which is null when nothing has been
            // chosen yet.
            _popup.HilightItem(_dropdown.Text);
            _popup.Visible = true;
        }

        private void OnTextChanging(string value)
        {
            // Text is updated before Changed fires, so handlers read the new value.
            _dropdown.Text = value;
            Changed.Fire();
        }
    }
}
