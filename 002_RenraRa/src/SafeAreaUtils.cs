/*
 * Converts Android system bar and keyboard insets into a density-independent safe area and reports
 * it through a callback. A listener on the view or window's decor view handles each insets change,
 * padding the view for the keyboard and passing the left, top, right and bottom bar insets divided
 * by the screen density. ListenerWrapper adapts the lambda to the Java listener interface.
 */
using System;
using Widgets.Core;
using Android.Views;
using AndroidX.Core.View;
using Android.App;

namespace RenraRa
{
    internal class SafeAreaUtils
    {
        public static void RemoveSystemInsets(
            Window window, Action<Thickness> updateSafeArea)
        {
            RemoveSystemInsets(window.DecorView, updateSafeArea);
        }

        public static void RemoveSystemInsets(
            View view, Action<Thickness> updateSafeArea)
        {
            ViewCompat.SetOnApplyWindowInsetsListener(view, new ListenerWrapper((_, insets) =>
            {
                // Insets are in pixels; dividing by density gives units of the safe area, e.g. a
                // 96 px top bar at density 3 becomes 32.
                var density = Application.Context.Resources.DisplayMetrics.Density;
                var insetsBars = insets.SystemWindowInsets;
                var insetsIme = insets.GetInsets(WindowInsetsCompat.Type.Ime());

                // While the keyboard shows, the view is padded by its height and the bottom safe
                // area drops to 0, e.g. a 900 px keyboard gives bottom padding 900 and bottom 0.
                if(insetsIme.Bottom > 0)
                {
                    view.SetPadding(0, 0, 0, insetsIme.Bottom);
                    updateSafeArea((
                        insetsBars.Left / density, 
                        insetsBars.Top / density, 
                        insetsBars.Right / density, 
                        0));
                }
                else
                {
                    view.SetPadding(0, 0, 0, 0);
                    updateSafeArea((
                        insetsBars.Left / density,
                        insetsBars.Top / density,
                        insetsBars.Right / density,
                        insetsBars.Bottom / density));
                }
                    
                // Returning Consumed stops child views from applying the same insets again.
                return WindowInsetsCompat.Consumed;
            }));
        }

        /// <summary>
        /// Derives from Java.Lang.Object so a managed delegate can be handed to Android as the
        /// listener.
        /// </summary>
        class ListenerWrapper : Java.Lang.Object, IOnApplyWindowInsetsListener
        {
            readonly Func<View, WindowInsetsCompat, WindowInsetsCompat> _func;
            public ListenerWrapper(Func<View, WindowInsetsCompat, WindowInsetsCompat> func)
            {
                _func = func;
            }
            public WindowInsetsCompat? OnApplyWindowInsets(
                View? v, WindowInsetsCompat? insets)
            {
                return _func(v, insets);
            }
        }
    }
}
