/*
 * Shows how far the cart total is from the checkout minimum, as a text line above a thin bar.
 * UpdateProgress picks the message and a fraction from 0 to 1, which it stores in _progressValue.
 * UpdateProgressWidget sizes the foreground bar as that fraction of the background bar's width,
 * and it reruns whenever the fraction or the background's size changes. When animated is true, the
 * fraction is tweened from its current value instead of jumping.
 */
using System.Threading;
using Widgets.Core;
using Widgets.Ext;
using Utils;

namespace CalroVio.NewPages;

class CartProgressBarWidget : OverflowWidget
{
    /// <summary>
    /// Filled fraction of the bar: 0 is empty and 1 is full.
    /// </summary>
    private readonly BindableValue<double> _progressValue = new(0);
    private readonly BorderWidget _progressLineBg, _progressLineFg;
    private readonly TextWidget _progressText2, _progressText1;
    private CancellationTokenSource _ctsAnimation;

    public CartProgressBarWidget(ImageRepository imageRepository)
    {
        _progressText1 = new TextWidget
        {
            TextColor = (255, 255, 255),
            FontSize = 14,
            Font = imageRepository.OpenSans600,
            Constraints = { Top = 8 }
        };
        _progressText1.AutoHug();
        _progressText2 = new TextWidget
        {
            TextColor = (255, 255, 255),
            FontSize = 14,
            Font = imageRepository.OpenSans400,
            Constraints = { Top = 8 }
        };
        _progressText2.AutoHug();
        var topTextsLine = new HorizontalStackWidget
        {
            Widgets = [_progressText1, _progressText2],
            Constraints = { UseActualWidth = true }
        };
        _progressLineBg = new BorderWidget
        {
            FillColor = (255, 255, 255, 75),
            Radius = 2,
            Constraints =
            {
                LeftRight = 16,
                Top = 8,
                Height = 4
            }
        };
        // Starts hidden and has its width set in code; Left = 16 lines it up with the background's
        // 16-pixel inset on each side.
        _progressLineFg = new BorderWidget
        {
            Visible = false,
            FillColor = (255, 255, 255),
            Radius = 2,
            Constraints =
            {
                Left = 16,
                UseActualWidth = true,
                Top = 8,
                Height = 4
            }
        };
        Widgets = [topTextsLine, _progressLineBg, _progressLineFg];
        _progressValue.Subscribe(UpdateProgressWidget);
        // Recomputes the fill when the background's size changes, so the fill keeps its proportion
        // after a resize.
        _progressLineBg.SizeValue.Subscribe(UpdateProgressWidget);
    }

    private void UpdateProgressWidget()
    {
        _progressLineFg.Visible = _progressValue.Value > 0;
        // For example, a 300-pixel background at 0.75 gives a 225-pixel fill.
        _progressLineFg.Width = (float)(_progressLineBg.Width * _progressValue.Value);
    }

    public void UpdateProgress(int quantity, DollarPrice price, DollarPrice minPrice, bool animated)
    {
        double value;
        // Checked first, so an empty cart always shows the minimum message and an empty bar,
        // whatever the price.
        if (quantity == 0)
        {
            value = 0;
            _progressText1.Text = minPrice.ToUsdString();
            _progressText2.Text = " minimum to check out";
        }
        else if (price >= minPrice)
        {
            value = 1;
            _progressText1.Text = "";
            _progressText2.Text = "Great! Add more books or check out now!";
        }
        else
        {
            // For example, $15 against a $20 minimum gives 0.75 and text showing the $5 still
            // needed.
            value = price.TotalDollars / minPrice.TotalDollars;
            _progressText1.Text = (minPrice - price).ToUsdString();
            _progressText2.Text = " left to check out";
        }

        if (!animated)
        {
            _progressValue.Value = value;
        }
        else
        {
            // Tweens from the current fraction to the new one with a duration of 400 and ease-out
            // cubic, setting the fraction and calling Layout at each step. The shared
            // _ctsAnimation field is passed to the animation by reference.
            new Animation()
                .WithDuration(400)
                .WithToken(ref _ctsAnimation)
                .WithBounds(_progressValue.Value, value)
                .WithEasing(Animation.EaseOutCubic)
                .WithCallback(dt =>
                {
                    _progressValue.Value = dt;
                    Layout();
                })
                .Play();
        }
    }
}
