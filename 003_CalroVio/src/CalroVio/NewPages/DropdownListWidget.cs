/*
 * A list of address suggestions, drawn as one button per AutocompleteAddressInfo over a white
 * bordered box. Tapping a row passes that row's item to Command. The widget starts with zero
 * height, and SetItems rebuilds all rows and then resizes the widget to the stack's measured
 * height.
 */
using System;
using System.Collections.Generic;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    class DropdownListWidget : OverflowWidget
    {
        /// <summary>
        /// A plain delegate that may be null, so taps made before it is assigned do nothing.
        /// </summary>
        public Action<AutocompleteAddressInfo> Command;

        private readonly BorderWidget _bg;
        private readonly VerticalStackWidget _host;

        public DropdownListWidget()
        {
            _bg = new BorderWidget
            {
                FillColor = 0xffffffff,
                StrokeColor = 0xdedee7ff,
                StrokeThickness = 1,
                Radius = 3
            };

            _host = new VerticalStackWidget
            {
                Constraints = { Top = 0, UseActualHeight = true }
            };

            Widgets = new WidgetCollection { _bg, _host };
            Constraints.Height = 0;
            Constraints.Bottom = 0;
        }


        /// <summary>
        /// Replaces all rows on each call. A 1-high divider goes only between rows, so three items
        /// give three buttons and two dividers. Each lambda captures the loop's item, which C#
        /// makes a fresh variable per iteration, so each button reports its own address.
        /// </summary>
        internal void SetItems(IReadOnlyList<AutocompleteAddressInfo> items)
        {
            var widgets = new List<AWidget>();

            foreach (var item in items)
            {
                if (widgets.Count > 0)
                {
                    widgets.Add(new BorderWidget { FillColor = 0xEEEEEEff, Height = 1 });
                }

                var button = new ButtonWidget
                {
                    Padding = (10, 0),
                    Text = item.ToDisplayString(),
                    Constraints = { Height = 30 },
                    HorizontalTextAlignment = TextAlignment.Begin,
                };
                button.Command.Add(() =>
                {
                    Command?.Invoke(item);
                });

                widgets.Add(button);
            }
            // Height is read after the new children are assigned, because the stack measures its
            // actual height from them. Bottom gets the negative of that value, e.g. -92 when the
            // stack measures 92.
            _host.Widgets = widgets.ToImmutableList();
            Constraints.Height = _host.Height;
            Constraints.Bottom = -_host.Height;
        }
    }
}
