/*
 * Builds a two-row top bar: the upper row holds a title, a flash toggle and a cart control, and
 * the lower row holds a cart progress bar. The bar's height is the fixed content height plus the
 * safe-area top inset, and it updates whenever SafeAreaValue changes. UpdateCart passes the cart
 * figures to the progress bar. It then either shows the plain cart button or shows a widened
 * button with a red count badge and the price, sizing the badge to the count and setting the
 * button width instantly or with an animation.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Misalio.Core;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class HomeTopMenuWidget : TopMenuBaseWidget
{
	private const float Line1Height = 44; // top
	private const float Line2Height = 43;

	/// <summary>
	/// 44 + 43 = 87.
	/// </summary>
	public const float ContentHeight = Line1Height + Line2Height; // just the widget wo safe area

	private readonly ImageRepository _imageRepository;

	private readonly ButtonWidget _cartEmpty;
	private readonly OverflowWidget _cartFull;

	private readonly BorderWidget _red;
	private readonly TextWidget _count;
	private readonly TextWidget _price;

	private readonly CartProgressBarWidget _progressBar;

	private CancellationTokenSource? _ctsAnimation;

	public Thickness SafeArea { get => SafeAreaValue.Value; set => SafeAreaValue.Value = value; }
	public readonly BindableValue<Thickness> SafeAreaValue = new(default);

	public HomeTopMenuWidget(ImageRepository imageRepository, Action<bool> toggleFlash, Action openCart)
	{
		_imageRepository = imageRepository;

		// Top = -6 with Radius 6 places the top rounding above the widget's top edge.
		var background = new BorderWidget { FillColor = ImageRepository.ColorBlueMain, Radius = 6, Constraints = { Top = -6 } };

		var textScanner = new TextWidget { Text = "Scanner", TextColor = (255, 255, 255), FontSize = 17, Font = imageRepository.OpenSans600, Constraints = { Right = 16 } };

		var imageFlash = new CheckboxImageWidget
		{
			ImageSize = (24, 24),
			TrueImage = imageRepository.GetImage("flash_on.png"),
			FalseImage = imageRepository.GetImage("flash_off.png"),
			Constraints = { Size = (44, 44), Left = 0 }
		};
		imageFlash.Checked.Add(false);
		imageFlash.Checked.Add(toggleFlash);

		// empty state

		_cartEmpty = new ButtonWidget
		{
			Icon = imageRepository.GetImage("tab_cart_white.png"),
			IconSize = (24, 24),
			Constraints = { Size = (44, 44), Right = 0 },
			ClickAction = openCart
		};

		// full state

		var buttonBlue = new ButtonWidget { BorderFillColor = (255, 255, 255), BorderRadius = 12, ClickAction = openCart };
		var imageCart = new ImageWidget { Image = imageRepository.GetImage("tab_cart_blue2.png"), Constraints = { Size = (24, 24), Left = 4 } };

		// Starting Left 31 - 14 aligns a 14-wide badge's right edge with the 31-wide button;
		// UpdateCart recomputes it for wider counts.
		_red = new BorderWidget { FillColor = (220, 78, 65), Radius = 7, Constraints = { UseActualWidth = true, UseActualHeight = true, Top = 1, Left = 31 - 14 } };

		_count = new TextWidget { TextColor = (255, 255, 255), FontSize = 9, Font = imageRepository.OpenSans600, Constraints = { UseActualWidth = true, UseActualHeight = true, Top = 1, Left = 31 - 14 } };

		_price = new TextWidget { TextColor = (82, 190, 255), FontSize = 14, Font = imageRepository.OpenSans600, HorizontalTextAlignment = TextAlignment.Leading, Constraints = { Left = 33 } };

		// Starts hidden at 31x31; UpdateCart widens it to fit the price.
		_cartFull = new OverflowWidget { Visible = false, Widgets = { buttonBlue, imageCart, _price, _red, _count }, Constraints = { Size = (31, 31), Right = 11, Bottom = 8 } };

		// Bottom = Line2Height stacks this row directly above the progress bar row.
		var line1 = new OverflowWidget { Widgets = { textScanner, imageFlash, _cartEmpty, _cartFull }, Constraints = { Height = Line1Height, Bottom = Line2Height } };

		_progressBar = new CartProgressBarWidget(imageRepository) { Constraints = { Height = Line2Height, Bottom = 0 } };

		Constraints.Top = 0;
		Widgets = [background, line1, _progressBar];

		this.SubscribeToValue(SafeAreaValue, area =>
		{
			// For example, a top inset of 47 gives 87 + 47 = 134.
			Constraints.Height = ContentHeight + area.Top;
		});
	}

	public void UpdateCart(int quantity, DollarPrice price, DollarPrice minPrice, bool animated)
	{
		_progressBar.UpdateProgress(quantity, price, minPrice, animated);

		if (quantity == 0)
		{
			_cartEmpty.Visible = true;
			_cartFull.Visible = false;
		}
		else
		{
			// The width animation plays only on the switch from empty to full; later updates while
			// already visible just snap to the new width.
			if (_cartFull.Visible) animated = false;

			_count.Text = quantity.ToString();
			_price.Text = price.ToUsdString();

			_cartEmpty.Visible = false;
			_cartFull.Visible = true;

			_count.Hug();

			var (width, _) = _count.Size;

			// Pads the measured count by 4 and keeps at least a 14-wide badge; a count measuring
			// 11 gives 15, so Left becomes 16.
			width = Math.Max(14, width + 4);
			_count.Size = _red.Size = (width, 14);

			_count.Constraints.Left = _red.Constraints.Left = 31 - width;

			var fromWidth = 31;
			// The price starts at Left 33, plus 6 of trailing space; a 40-wide price gives 79.
			var toWidth = 33 + _imageRepository.MeasureText(_price).width + 6;

			if (!animated)
			{
				// Cancels any running grow animation so its callback cannot overwrite the width
				// set below.
				Tasks.DeleteCts(ref _ctsAnimation);
				_cartFull.Constraints.Width = toWidth;
				Layout();
			}
			else
			{
				// Grows from the collapsed 31 to toWidth over 400, with EaseOutBack overshooting
				// slightly before settling.
				new Animation()
					.WithDuration(400)
					.WithToken(ref _ctsAnimation)
					.WithBounds(fromWidth, toWidth)
					.WithEasing(Animation.EaseOutBack)
					.WithCallback(dt =>
					{
						_cartFull.Constraints.Width = (int)dt;
						Layout();
					})
					.Play();
			}
		}
	}
}
