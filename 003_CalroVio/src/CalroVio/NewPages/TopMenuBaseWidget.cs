/*
 * Overflow container base for top menus, with a 44-unit default height.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class TopMenuBaseWidget : OverflowWidget
    {
        public const float DefaultHeight = 44;
    }
}
