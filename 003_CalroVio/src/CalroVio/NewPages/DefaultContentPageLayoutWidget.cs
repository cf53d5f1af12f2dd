using System.Linq;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class DefaultContentPageLayoutWidget : VerticalGridWidget
{
    public const float FixMenuRadius = 6;
    public float TopMenuHeight => 44;
    public float BottomMenuHeight => 49;
    
    public DefaultContentPageLayoutWidget(IPlatformInfo platformInfo, TopMenuBaseWidget? topMenu, AWidget content, BottomMenuWidget? bottomMenu = null)
    {
        if (topMenu != null)
        {
            // E.g. a 20-unit top inset gives a 64-unit menu.
            topMenu.Constraints.Height = (float)platformInfo.SafeAreaInsetsTop + TopMenuHeight;
            topMenu.Constraints.Bottom = -FixMenuRadius;
            topMenu.Constraints.Order = 1;
        }
        
        content.Constraints.Order = 2;
        
        if (bottomMenu != null)
        {
            bottomMenu.Constraints.Height = (float)platformInfo.SafeAreaInsetsBottom + BottomMenuHeight;
            bottomMenu.Constraints.Top = -FixMenuRadius;
            bottomMenu.Constraints.Order = 3;
        }
        
        // Null menus are dropped; the list puts content first, while Order numbers the pieces 1, 2
        // and 3.
        Widgets = new AWidget?[] { content, topMenu, bottomMenu }.Where(it => it != null).ToImmutableList()!;
    }
}
