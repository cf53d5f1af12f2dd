/*
 * Bottom modal that wraps the buyback explanation plus an OK button that hides it. The modal
 * starts hidden and passes OpenScannerCallback straight through to the inner explanation widget.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class HowDoesBuybackWorkModalWidget : ModalBottomWidget
{
    private readonly HowDoesBuybackWorkWidget _howDoesBuybackWork;

    public Action OpenScannerCallback
    {
        get => _howDoesBuybackWork.OpenScannerCallback;
        set => _howDoesBuybackWork.OpenScannerCallback = value;
    }

    public HowDoesBuybackWorkModalWidget(ImageRepository imageRepository)
    {
        _howDoesBuybackWork = new HowDoesBuybackWorkWidget(imageRepository);
        // OK only hides the modal and does not call OpenScannerCallback.
        var closeButton = new ButtonWidget
        {
            StyleId = "Primary",
            Text = "OK",
            Constraints =
            {
                Height = 46
            }
        }.OnClick(() => Visible = false);
        Content = new WidgetCollection(_howDoesBuybackWork, closeButton);
        Visible = false;
    }
}
