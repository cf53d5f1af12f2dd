/*
 * Wraps Android typefaces, bitmaps and the activity window behind the core's font, image and
 * window-host interfaces. Font measures text either with a shared Paint or by laying out a hidden
 * TextView, and converts device pixels back to density-independent units. ImageFactory decodes
 * bitmaps and builds fonts from streams or assets. It reconfigures its context to a font scale of
 * 1.0. SingleWindowHost swaps root views in one activity, hands the old view back to the
 * ViewFactory, and forwards the Back key to the current root widget.
 */
using Android.Content;
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using Widgets.Core;

namespace Widgets.Droid
{
    class Font : IFont
    {
        public readonly Typeface Typeface;
        private readonly float _density;
        private readonly float _fontScale;
        private readonly Android.Widget.TextView _textView;
        /// <summary>
        /// Shared by every MeasureText2 call, so each call resets all its settings before
        /// measuring.
        /// </summary>
        private readonly Paint _paint = new Paint();

        /// <summary>
        /// A null typeface is accepted (GetDefaultFont relies on it), which leaves Paint and
        /// TextView on the platform default face.
        /// </summary>
        public Font(Typeface typeface, Context context)
        {
            Typeface = typeface;
            _density = context.Resources!.DisplayMetrics!.Density;
            _fontScale = context.Resources!.Configuration!.FontScale;

            _textView = new Android.Widget.TextView(context);
            _textView.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
        }
        /// <summary>
        /// Sizes are in density-independent units: size 10 at density 2 gives a 20 px paint, and a
        /// 60 px measured width comes back as 30.
        /// </summary>
        public (float W, float H) MeasureText2(string text, float size)
        {
            _paint.Flags = 0;
            _paint.AntiAlias = true;
            _paint.FilterBitmap = true;
            _paint.Dither = true;
            _paint.TextAlign = Paint.Align.Left;
            _paint.TextSize = size * _density;
            _paint.SetTypeface(Typeface);
            var fontMetrics = _paint.GetFontMetrics();
            // Bottom minus Top is the full line extent, including descenders, rather than only the
            // cap height.
            float h = fontMetrics.Bottom - fontMetrics.Top;
            return (_paint.MeasureText(text, 0, text.Length) / _density, h / _density);
        }

        /// <summary>
        /// Measures through real TextView layout, so the result includes the view's padding. Width
        /// and height are scaled by the font scale read from the context that was given to the
        /// constructor.
        /// </summary>
        public (float W, float H) MeasureText(string text, float size)
        {
            _textView.Text = text;
            _textView.SetTextSize(Android.Util.ComplexUnitType.Px, size * _density);
            _textView.SetTypeface(Typeface, Android.Graphics.TypefaceStyle.Normal);

            // Unspecified specs with size 0 let the TextView take its natural, unwrapped size.
            int widthMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
            int heightMeasureSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
            _textView.Measure(widthMeasureSpec, heightMeasureSpec);
            return (_fontScale * _textView.MeasuredWidth / _density, _fontScale * _textView.MeasuredHeight / _density);
        }
    }

    class Image : IImage
    {
        public readonly Bitmap Bitmap;

        public int PixelWidth => Bitmap.Width;

        public int PixelHeight => Bitmap.Height;
        public Image(Bitmap bitmap)
        {
            Bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
        }
    }

    public class ImageFactory : IImageFactory
    {
        private readonly string _cacheDir;
        private readonly Android.Content.Res.AssetManager _assets;
        private readonly Font _defaultFont;
        private readonly Context _context;

        public Context ConfiguredContext => _context;

        public ImageFactory(Context context)
        {
            // Views built from this factory use the reconfigured context, but the cache dir,
            // assets and default font come from the original one.
            _context = ReconfigureContext(context);
            _cacheDir = context.CacheDir!.AbsolutePath;
            _assets = context.Assets!;
            _defaultFont = new Font(null!, context);
        }

        /// <summary>
        /// Sets the font scale to 1.0 and creates a context from that configuration. Text created
        /// through the returned context then ignores the system font-size setting.
        /// </summary>
        public static Context ReconfigureContext(Context context)
        {
            var config = context.Resources!.Configuration;
            config!.FontScale = 1.0f;
            return context.CreateConfigurationContext(config)!;
        }

        public IImage? FromStream(System.IO.Stream stream)
        {
            // Returns null rather than throwing when the stream cannot be decoded as a bitmap.
            var bitmap = BitmapFactory.DecodeStream(stream);
            if (bitmap == null)
            {
                return null;
            }
            return new Image(bitmap);
        }

        public ImagePixels LoadImagePixels(Stream stream)
        {
            throw new NotImplementedException();
        }

        public bool SaveImagePixels(System.IO.Stream stream, ImagePixels image)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Typeface.CreateFromFile needs a path, so the stream is copied into a temporary file in
        /// the cache directory. The file is deleted once the typeface has been created.
        /// </summary>
        public IFont LoadFont(System.IO.Stream stream)
        {
            var ttfFilePath = _cacheDir + "/font-8738rtgfksdgof23478.ttf";
            try
            {
                // File.OpenWrite does not truncate, so the file is deleted first to stop leftover
                // bytes from a longer earlier font trailing the new data; a failed delete is
                // ignored.
                System.IO.File.Delete(ttfFilePath);
            }
            catch { }
            using (var tmpStream = System.IO.File.OpenWrite(ttfFilePath))
            {
                stream.CopyTo(tmpStream);
            }
            var typeface = Typeface.CreateFromFile(ttfFilePath);
            try
            {
                System.IO.File.Delete(ttfFilePath);
            }
            catch { }
            return new Font(typeface, _context);
        }
        public IFont GetDefaultFont()
        {
            return _defaultFont;
        }

        public IFont LoadFontByName(string name)
        {
            // Name is a path inside the app's assets.
            var typeface = Typeface.CreateFromAsset(_assets, name);
            return new Font(typeface, _context);
        }

        public IImage FromVisualUnits(int pixelWidth, int pixelHeight, double dpi, IEnumerable<AVisualUnit> units)
        {
            throw new NotImplementedException();
        }

        public bool SaveImage(IImage image, Stream stream)
        {
            throw new NotImplementedException();
        }

        public bool SaveImagePixels(ImagePixels image, Stream stream)
        {
            throw new NotImplementedException();
        }
    }

    public class SingleWindowHost : ISingleWindowHost
    {
        private readonly Android.App.Activity _activity;
        private readonly ViewFactory _viewFactory;
        private RootWidgetView? _documentView;

        public SingleWindowHost(Android.App.Activity activity, ViewFactory viewFactory)
        {
            _activity = activity;
            _viewFactory = viewFactory;
        }

        /// <summary>
        /// ShowWindow must run before OnKeyDown, which dereferences the current view without a
        /// check.
        /// </summary>
        public void ShowWindow(RootWidget content)
        {
            var view = _viewFactory.GetView(content);

            if (_documentView != null)
            {
                // The new root starts at the previous root's size, so its layout can begin before
                // Android reports a size.
                view.Widget.Size = _documentView.Widget.Size;
            }

            _activity.SetContentView(view.AndroidView);

            if (_documentView != null)
            {
                // Clearing the old view's widget drops its subscriptions and returns its children
                // before the view itself goes back to the factory for reuse.
                _documentView.Widget = null!;
                _viewFactory.ReturnView(_documentView);
            }

            _documentView = view;
        }

        /// <summary>
        /// Only the Back key is consumed: it fires the close callback and then sends
        /// PhoneKeyPressed.Back to every gesture. The out value matches the return value.
        /// </summary>
        public bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e, out bool result)
        {
            if (e.KeyCode == Android.Views.Keycode.Back)
            {
                _documentView!.Widget.CloseCallback.Fire();
                foreach (var gesture in _documentView.Widget.Gestures)
                {
                    gesture.OnEvent(PhoneKeyPressed.Back);
                }
                result = true;
                return true;
            }
            result = false;
            return false;
        }
    }
}
