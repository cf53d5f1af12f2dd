/*
 * Builds the checkout page's widget tree and exposes the properties and setters that
 * Checkout3PageController uses to drive it. Two bindable flags carry the payout choice. _isPayPal
 * is the one the controller sets, and _isCheck follows it as its inverse, so the two method
 * buttons highlight exclusively and the PayPal email row shows only in PayPal mode. Taps on
 * buttons, the coupon widget and the agreement row are forwarded to Listener through
 * null-conditional calls. The agreement checkbox state also restyles the Sell books button.
 */
using Misalio.Model;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class Checkout3PageWidget : DefaultPageWidgetBase
{
    private readonly UniversalInputWidget _changePayPal;
    private readonly CouponCodeWidget _coupon;
    private readonly TextWidget _bonusDesc;
    private readonly CheckboxImageWidget _iAgreeImage;
    private readonly TextWidget _offerPrice;
    private readonly ImageRepository _imageRepository;
    private readonly HorizontalScrollWidget _books;
    /// <summary>
    /// The controller never sets _isCheck; it is written only by the _isPayPal subscription in the
    /// constructor.
    /// </summary>
    private readonly BindableValue<bool> _isCheck = new (false);
    private readonly BindableValue<bool> _isPayPal = new (false);

    public Checkout3PageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo = null)
        : base(imageRepository, platformInfo)
    {
        _imageRepository = imageRepository;
        // platformInfo defaults to null, which leaves no top padding.
        var topPadding = (float) (platformInfo?.SafeAreaInsetsTop ?? 0);
        // Keeps _isCheck the inverse of _isPayPal whenever _isPayPal changes, so only one method
        // button shows as active.
        _isPayPal.Subscribe(it => _isCheck.Value = !it);
        BorderWidget whiteRegion = new()
        {
            FillColor = (255, 255, 255)
        };

        DefaultWhiteTopMenuWidget topMenuWidget = new(imageRepository, topPadding)
        {
            Title = "Checkout",
            BackArrowAction = () => Listener?.Back()
        };

        ImageWidget stepImageWidget = new()
        {
            Image = imageRepository.GetImage("checkout_step_3.png"),
            ImageAlignment = ImageAlignment.Center,
            Constraints =
            {
                Height = 39,
            }
        };

        TextWidget stepTextWidget = new()
        {
            Text = "Step 3. Checkout",
            TextColor = ImageRepository.ColorBlackText80,
            FontSize = 20,
            Font = imageRepository.OpenSans600,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Constraints =
            {
                Height = 38,
            }
        };

        TextWidget payMethodTextWidget = new()
        {
            Text = "How do we pay you",
            TextColor = ImageRepository.ColorBlackText80,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Font = imageRepository.OpenSans600,
            FontSize = 18,
            Constraints =
            {
                Height = 25,
            }
        };

        // The check button is kept in a field so IsCheckMethodAvailable can hide it; the PayPal
        // button needs no later access.
        _checkButton = CreateButton(imageRepository, "Check", "icon_check_blue.png", _isCheck, () => Listener?.UseCheckPayment());
        var paypalButton = CreateButton(imageRepository, "PayPal", "icon_paypal_blue.png", _isPayPal, () => Listener?.UsePaypalPayment());
        
        // CollapseInvisible is set so the grid can drop the check button when it is hidden for
        // Canadian users.
        HorizontalGridWidget horizontalGridWidget = new()
        {
            CollapseInvisible = true,
            Spacing = 10,
            Widgets =
            {
                _checkButton,
                paypalButton
            },
            Constraints =
            {
                Height = 77,
            }
        };

        // A read-only field showing the confirmed PayPal email. Its Change action leaves checkout
        // through ChangePaypalEmail, and its visibility follows _isPayPal through the subscription
        // near the end of the constructor.
        _changePayPal = new UniversalInputBuilder(imageRepository)
            .WithLabel("PAYPAL EMAIL")
            .WithReadOnlyInput()
            .WithRightAction("Change", () => Listener?.ChangePaypalEmail())
            .Build();

        // The three callbacks handle change, apply and remove. Apply unfocuses every input before
        // asking the controller to save the code.
        _coupon = new CouponCodeWidget(
            imageRepository,
            () => Listener?.ChangeBonus(),
            () =>
            {
                UnfocusAll();
                Listener?.ApplyBonus();
            },
            () => Listener?.RemoveBonus()
        )
        {
            Padding = (-15, 0)
        };

        TextWidget reviewWidget = new()
        {
            Text = "Order details",
            TextColor = ImageRepository.ColorBlackText80,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Font = imageRepository.OpenSans600,
            FontSize = 18
        };

        ButtonWidget showMoreWidget = new()
        {
            Text = "Show more",
            TextColor = ImageRepository.ColorBlueMain,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Far,
            Constraints =
            {
                Width = 90,
                Right = 0
            },
            Command =
            {
                () => Listener?.ShowMore()
            }
        };

        OverflowWidget reviewOverflowWidget = new()
        {
            Widgets =
            {
                reviewWidget,
                showMoreWidget
            },
            Constraints =
            {
                Height = 25
            }
        };

        // Filled by SetBooks; its height of 134 matches the height of each book tile.
        _books = new()
        {
            Spacing = 10,
            Constraints =
            {
                Height = 134,
            }
        };

        TextWidget ourTotalOfferTextWidget = new()
        {
            Text = "Our total offer",
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Font = imageRepository.OpenSans400,
            FontSize = 16,
        };

        // Its text is set through the OfferPrice property from the controller's total-offer
        // stream.
        _offerPrice = new()
        {
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Far,
            Font = imageRepository.OpenSans600,
            FontSize = 20
        };
        OverflowWidget bookReviewInfoWidget = new()
        {
            Widgets =
            {
                ourTotalOfferTextWidget,
                _offerPrice
            },
            Constraints =
            {
                Height = 28,
            }
        };
        // Hidden until BonusDescription receives non-empty text.
        _bonusDesc = new()
        {
            Visible = false,
            Multiline = true,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Far,
            Constraints =
            {
                UseActualHeight = true,
            },
            FontSize = 16,
        };
        _iAgreeImage = new CheckboxImageWidget()
        {
            ImageSize = (15, 15),
            TrueImage = imageRepository.GetImage("checkbox_yes.png"),
            FalseImage = imageRepository.GetImage("checkbox_no.png"),
            Constraints =
            {
                Width = 15
            }
        };

        TextWidget agreeWidget = new()
        {
            Text = " I agree to the ",
            Font = imageRepository.OpenSans400,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Constraints =
            {
                UseActualWidth = true,
            },
        };
        agreeWidget.Hug();

        HorizontalStackWidget agreeHorizontalStackWidget = new()
        {
            Widgets =
            {
                _iAgreeImage,
                agreeWidget
            },
            Constraints =
            {
                UseActualWidth = true,
            }
        };
        // Tapping the checkbox or its label flips Checked before notifying the controller, so
        // IsAgreedChanged tracks the new value.
        agreeHorizontalStackWidget.Gestures.Add(new DefaultButtonGesture(agreeHorizontalStackWidget)
        {
            Click = () =>
            {
                _iAgreeImage.Checked.Value = !_iAgreeImage.Checked.Value;
                Listener?.IsAgreedChanged();
            }
        });

        TextWidget policyWidget = new()
        {
            Text = "Book Selling Policy",
            TextColor = ImageRepository.ColorRed,
            Font = imageRepository.OpenSans400,
            HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
            Constraints =
            {
                UseActualWidth = true,
            },
        };
        policyWidget.Hug();

        HorizontalStackWidget policyHorizontalStackWidget = new()
        {
            Widgets =
            {
                agreeHorizontalStackWidget,
                policyWidget
            },
            Constraints =
            {
                Height = 28,
                Left = 0
            }
        };
        // Tapping the policy row asks the controller to open the Book Selling Policy step.
        policyHorizontalStackWidget.Gestures.Add(new DefaultButtonGesture(policyHorizontalStackWidget)
        {
            Click = () => Listener?.OpenSellingPolicy()
        });
        // The button is wired to SellBooks whatever its style. SellBooks itself returns early
        // while IsAgreed is false, and the style only mirrors the checkbox.
        ButtonWidget sellBooks = new()
        {
            StyleId = "Primary",
            Text = "Sell books",
            Constraints =
            {
                Height = 46,
                Top = 5,
            },
            ClickAction = () => Listener?.SellBooks()
        };
        VerticalStackWidget contentVerticalStackWidget = new()
        {
            CollapseInvisible = true,
            Padding = 15,
            Spacing = 15,
            Widgets =
            {
                stepTextWidget,
                payMethodTextWidget,
                horizontalGridWidget,
                _changePayPal,
                (_coupon, reviewOverflowWidget, _books, (bookReviewInfoWidget, _bonusDesc, policyHorizontalStackWidget, sellBooks))
            }
        };
        // Tapping the content area unfocuses all inputs.
        contentVerticalStackWidget.Gestures.Add(new UnfocusGesture(UnfocusAll));
        ScrollWidget contentScrollWidget = new()
        {
            Content = contentVerticalStackWidget,
            Constraints =
            {
                Order = 10
            }
        };

        GradientWidget gradientWidget = new();

        VerticalGridWidget mainFormGridWidget = new()
        {
            Widgets =
            {
                topMenuWidget,
                stepImageWidget,
                contentScrollWidget,
                gradientWidget
            }
        };
        // _loading and _noInternet come from the base class and are added after the main form.
        Widgets = new WidgetCollection
        {
            whiteRegion,
            mainFormGridWidget,
            _loading,
            _noInternet
        };

        // The email row is visible only while PayPal is the selected method.
        _isPayPal.Subscribe(it => _changePayPal.Visible = it);

        // Sell books switches between the Primary and PrimaryDisabled styles as the agreement
        // checkbox changes.
        _iAgreeImage.Checked.Subscribe(it => sellBooks.StyleId = it ? "Primary" : "PrimaryDisabled");

        AutoScrollToFocusedInputs(contentScrollWidget);
    }
    
    /// <summary>
    /// The controller's constructor sets this. Every callback uses ?., so a tap before assignment
    /// does nothing.
    /// </summary>
    public Checkout3PageController Listener { get; internal set; }
    private readonly AWidget _checkButton;

    /// <summary>
    /// Maps straight to the check button's visibility; the controller sets it to false for Canadian
    /// users.
    /// </summary>
    public bool IsCheckMethodAvailable
    {
        get => _checkButton.Visible;
        set => _checkButton.Visible = value;
    }

    /// <summary>
    /// Writing this flag also updates _isCheck, both button highlights and the email row's
    /// visibility through their subscriptions.
    /// </summary>
    public bool IsPaypalMethod
    {
        get => _isPayPal.Value;
        set => _isPayPal.Value = value;
    }

    public string PayPalEmail
    {
        get => _changePayPal.Text;
        set => _changePayPal.Text = value;
    }

    /// <summary>
    /// Builds a payout-method tile. An OverflowWidget stacks a bordered ButtonWidget under an
    /// icon-and-label column, and the active flag picks the icon and border color.
    /// </summary>
    private static AWidget CreateButton(ImageRepository imageRepository, string labelText, string labelImage, BindableValue<bool> active, Action action)
    {
        ButtonWidget button = new()
        {
            BorderRadius = 6,
            BorderStrokeThickness = 1,
        };
        // The action runs on click whether or not the tile is active.
        button.Command.Add(action);
        
        ImageWidget image = new()
        {
            Constraints =
            {
                Size = (27, 27),
            },
            ImageAlignment = ImageAlignment.Center,
        };

        TextWidget textWidget = new()
        {
            Text = labelText,
            Constraints =
            {
                Height = 22,
            }
        };

        VerticalStackWidget verticalStack = new()
        {
            Widgets =
            {
                image,
                textWidget
            },
            Constraints =
            {
                UseActualHeight = true
            }
        };


        OverflowWidget overflow = new();
        overflow.Widgets = new()
        {
            button,
            verticalStack
        };
        // Inactive tiles load a gray icon by swapping "_blue." for "_gray." in the file name, so
        // "icon_paypal_blue.png" becomes "icon_paypal_gray.png", and they use the lighter border
        // color.
        active.Subscribe(yes =>
        {
            if (yes)
            {
                image.Image = imageRepository.GetImage(labelImage);
                button.BorderStrokeColor = ImageRepository.ColorBlueMain;
            }
            else
            {
                image.Image = imageRepository.GetImage(labelImage.Replace("_blue.", "_gray."));
                button.BorderStrokeColor = ImageRepository.ColorBlue_d4e8fe;
            }
        });
        
        return overflow;
    }

    /// <summary>
    /// ChangeBonus and ApplyBonus read this when saving a coupon.
    /// </summary>
    public string CouponCode => _coupon.Code;

    /// <summary>
    /// Write-only; ApplyBonus sets it to true to refocus the field after the returned bonus id is
    /// empty.
    /// </summary>
    public bool CouponCodeFocused
    {
        set => _coupon.Focused = value;
    }

    public string OfferPrice
    {
        set => _offerPrice.Text = value;
    }

    /// <summary>
    /// The text is set and Hug applied before visibility is updated; null or empty text hides the
    /// description.
    /// </summary>
    public string BonusDescription
    {
        set
        {
            _bonusDesc.Text = value;
            _bonusDesc.Hug();
            _bonusDesc.Visible = !string.IsNullOrEmpty(value);
        }
    }

    /// <summary>
    /// Backed by the checkbox's Checked value, so setting it also updates the Sell books style.
    /// </summary>
    public bool IsAgreed
    {
        get => _iAgreeImage.Checked.Value;
        set => _iAgreeImage.Checked.Value = value;
    }

    /// <summary>
    /// Rebuilds the book strip from scratch. Each book becomes a 75 by 134 tile with a 90-high
    /// auto-loading cover and an ellipsized multi-line title, and an empty list leaves the strip
    /// empty.
    /// </summary>
    public void SetBooks(IReadOnlyList<(string ImageUrl, string Title)> books)
    {
        List<AWidget> items = [];
        foreach (var book in books)
        {
            ImageWithAutoLoadWidget imageWidget = new(_imageRepository)
            {
                ImageUrl = book.ImageUrl,
                ImageAlignment = ImageAlignment.Center,
                Constraints =
                {
                    Height = 90,
                }
            };

            TextWidget textWidget = new()
            {
                Text = book.Title,
                Multiline = true,
                Ellipsize = true,
                Font = _imageRepository.OpenSans400,
                FontSize = 14,
                HorizontalTextAlignment = global::Widgets.Core.TextAlignment.Near,
                VerticalTextAlignment = global::Widgets.Core.TextAlignment.Near
            };
            items.Add(new VerticalGridWidget
            {
                Spacing = 5,
                Size = (75, 134),
                Widgets =
                {
                    imageWidget,
                    textWidget
                }
            });
        }

        // Replacing the whole collection drops any tiles from an earlier call.
        _books.Widgets = items.ToImmutableList();
    }

    /// <summary>
    /// Passes the summary's coupon, which is null when none is applied, straight to the coupon
    /// widget.
    /// </summary>
    internal void SetCouponInfo(CouponInfo info)
    {
        _coupon.SetCouponInfo(info);
    }
}
