/*
 * Builds a white top bar: a white background plus a host area placed below the safe-area inset,
 * holding a title text and, once a back action is set, a back-arrow button. The host's child list
 * is swapped to change what shows, so the last assignment to BackArrowAction or CustomTitleWidget
 * decides the content.
 */
using System;
using System.Linq;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class DefaultWhiteTopMenuWidget : TopMenuBaseWidget
    {
        /// <summary>
        /// Height of the visible bar below the safe area; the title's height and the back button's
        /// size both use it.
        /// </summary>
        public const float ContentHeight = 44;

        private readonly TextWidget _title;
        private readonly ButtonWidget _backButton;
        private readonly OverflowWidget _host;

        public string Title
        {
            get => _title.Text;
            set => _title.Text = value;
        }

        public Action BackArrowAction
        {
            set
            {
                // The button is filtered out before being appended, so setting the action again
                // never adds it twice.
                _host.Widgets = _host.Widgets
                    .Where(it => it != _backButton)
                    .Concat(new[] { _backButton }).ToImmutableList();

                _backButton.ClickAction = value;
            }
        }


        public AWidget CustomTitleWidget
        {
            // Replaces the host's whole list with one widget, or with the title when given null,
            // so a back button added earlier is dropped from the host.
            set => _host.Widgets = value ?? _title;
        }

        public DefaultWhiteTopMenuWidget(ImageRepository imageRepository, float safeAreaTop)
        {
            var topBackground = new BorderWidget
            {
                FillColor = (255, 255, 255)
            };

            _title = new TextWidget
            {
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 17,
                Font = imageRepository.OpenSans600,
                Constraints =
                {
                    Height = ContentHeight,
                    Bottom = 0
                }
            };

            _backButton = new ButtonWidget
            {
                IconSize = (30, 30),
                Icon = imageRepository.GetImage("view_arrow_back.png"),
                Constraints =
                {
                    Left = 0,
                    Bottom = 0,
                    Size = (ContentHeight, ContentHeight)
                }
            };

            _host = new OverflowWidget
            {
                Widgets = _title,
                Constraints =
                {
                    Top = safeAreaTop,
                }
            };

            Widgets = (topBackground, _host);

            // With a safe-area inset of 20 the bar is 20 + 44 = 64 tall.
            Constraints.Height = safeAreaTop + ContentHeight;
        }
    }
}
