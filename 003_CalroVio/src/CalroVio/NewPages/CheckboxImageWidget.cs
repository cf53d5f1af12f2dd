/*
 * Image button that flips a bound boolean when tapped and shows one of two images for that state.
 * When AutoToggle is on, a tap inverts Checked. When it is off, the tap only raises Toggling and
 * the owner decides what to do. UpdateImage is subscribed to Checked and to both image bindings,
 * so changing any of the three picks the icon again.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class CheckboxImageWidget : OverflowWidget
{
    private readonly ButtonWidget _image;
    private readonly BindableValue<IImage> _trueImage = new BindableValue<IImage>(null);
    private readonly BindableValue<IImage> _falseImage = new BindableValue<IImage>(null);

    public (float, float) ImageSize
    {
        get => ((float, float))_image.IconSize;
        set => _image.IconSize = value;
    }

    public IImage TrueImage
    {
        get => _trueImage.Value;
        set => _trueImage.Value = value;
    }

    public IImage FalseImage
    {
        get => _falseImage.Value;
        set => _falseImage.Value = value;
    }

    public event Action Toggling;
    public readonly BindableValue<bool> Checked = new BindableValue<bool>(false);
    public bool AutoToggle = true;

    public CheckboxImageWidget()
    {
        _image = new ButtonWidget
        {
            ClickAction = Toggle
        };

        Widgets = _image;

        Checked.Subscribe(UpdateImage);
        _trueImage.Subscribe(UpdateImage);
        _falseImage.Subscribe(UpdateImage);
    }

    /// <summary>
    /// With AutoToggle false, Toggling is the only effect of a tap, and Checked stays as it is
    /// until someone writes it.
    /// </summary>
    private void Toggle()
    {
        if (AutoToggle)
        {
            Checked.Value = !Checked.Value;
        }
        else
        {
            Toggling?.Invoke();
        }
    }

    private void UpdateImage()
    {
        if (Checked.Value)
        {
            _image.Icon = TrueImage;
        }
        else
        {
            _image.Icon = FalseImage;
        }
    }
}
