/*
 * Row made of a checkbox image and a text label, where a tap on either one goes through the same
 * toggle rule. AutoToggle and Checked belong to the inner CheckboxImageWidget. With AutoToggle on,
 * each tap inverts Checked. With it off, each tap is re-raised as this row's Toggling event for
 * the owner to handle.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class HorizontalCheckboxImageLabelWidget : HorizontalStackWidget
{
    private readonly CheckboxImageWidget _image;
    private readonly ButtonWidget _label;

    public (float, float) ImageSize
    {
        get => _image.ImageSize;
        set => _image.ImageSize = value;
    }

    public string Text
    {
        get => _label.Text;
        set => _label.Text = value;
    }

    public float FontSize
    {
        get => _label.FontSize;
        set => _label.FontSize = value;
    }

    public BindableValue<bool> Checked => _image.Checked;

    public bool AutoToggle
    {
        get => _image.AutoToggle;
        set => _image.AutoToggle = value;
    }

    public event Action Toggling;

    public HorizontalCheckboxImageLabelWidget(ImageRepository imageRepository)
    {
        _image = new CheckboxImageWidget
        {
            ImageSize = (16, 16),
            TrueImage = imageRepository.GetImage("checkbox_yes.png"),
            FalseImage = imageRepository.GetImage("checkbox_no.png"),
            Constraints =
            {
                Width = 15,
            }
        };
        // The image raises Toggling only when AutoToggle is off. OnToggling then finds AutoToggle
        // off as well and forwards the event outward.
        _image.Toggling += OnToggling;
        _label = new ButtonWidget
        {
            Font = imageRepository.OpenSans400,
            HorizontalTextAlignment = TextAlignment.Start,
            Constraints =
            {
                UseActualWidth = true
            }
        }.OnClick(OnToggling)
        .AutoHug();

        Widgets = new WidgetCollection(_image, _label);
        Constraints.UseActualWidth = true;
    }

    private void OnToggling()
    {
        if (AutoToggle)
        {
            _image.Checked.Value = !_image.Checked.Value;
        }
        else
        {
            Toggling?.Invoke();
        }
    }
}
