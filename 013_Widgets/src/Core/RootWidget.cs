using System.Collections.Generic;

namespace Widgets.Core
{
    /// <summary>
    /// The top of a window. The platform view writes the window size into Size, and the content
    /// fills it; pages apply the safe area themselves. Gestures here get keys such as Back from the
    /// host, not touches.
    /// </summary>
    public class RootWidget : AWidget
    {
        public readonly BindableValue<AWidget?> ContentValue = new BindableValue<AWidget?>();
        public readonly BindableValue<Thickness> SafeAreaValue = new BindableValue<Thickness>();
        public readonly BindableValue<bool> IsClosedValue = new BindableValue<bool>(true);
        public readonly BindableCallback CloseCallback = new BindableCallback();

        public RootWidget()
        {
            ContentValue.Changed += FillWithContent;
            SizeValue.Changed += FillWithContent;
        }

        public AWidget? Content
        {
            get => ContentValue.Value;
            set => ContentValue.Value = value;
        }

        public Thickness SafeArea
        {
            get => SafeAreaValue.Value;
            set => SafeAreaValue.Value = value;
        }

        public List<AGesture> Gestures { get; } = new List<AGesture>();

        public override IEnumerable<AWidget> InnerWidgets => Content == null ? new AWidget[0] : new[] { Content };

        private void FillWithContent()
        {
            if (Content != null)
            {
                Content.Position = default;
                Content.Size = Size;
            }
        }
    }

    /// <summary>
    /// A vertical scroller. The content takes the scroller's width and keeps its own height, so it
    /// can be taller; ScrollYValue is the scroll offset in dp, kept in step with the platform view.
    /// </summary>
    public class ScrollWidget : AWidget
    {
        public readonly BindableValue<AWidget?> ContentValue = new BindableValue<AWidget?>();
        public readonly BindableValue<float> ScrollYValue = new BindableValue<float>();

        public ScrollWidget()
        {
            ContentValue.Changed += FitContentWidth;
            SizeValue.Changed += FitContentWidth;
        }

        public AWidget? Content
        {
            get => ContentValue.Value;
            set => ContentValue.Value = value;
        }

        public override IEnumerable<AWidget> InnerWidgets => Content == null ? new AWidget[0] : new[] { Content };

        private void FitContentWidth()
        {
            if (Content != null)
            {
                Content.Position = default;
                Content.Width = Width;
            }
        }
    }
}
