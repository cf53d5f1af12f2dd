using System.Collections.Generic;

namespace Widgets.Core
{
    /// <summary>
    /// A widget that draws itself: on every platform draw OnVisual lists what to paint, in dp from
    /// the widget's top-left. VisualValue changes whenever a drawing input or the size changes,
    /// which tells the view to draw again.
    /// </summary>
    public abstract class CanvasWidget : AWidget
    {
        public readonly BindableValue<int> VisualValue = new BindableValue<int>();

        protected CanvasWidget()
        {
            SizeValue.Changed += () => VisualValue.Value++;
        }

        public abstract IEnumerable<AVisualUnit> OnVisual(double width, double height);

        /// <summary>
        /// Sets a drawing input; only a different value redraws, through OnVisualChanged.
        /// </summary>
        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnVisualChanged();
        }

        protected virtual void OnVisualChanged() => VisualValue.Value++;
    }
}
