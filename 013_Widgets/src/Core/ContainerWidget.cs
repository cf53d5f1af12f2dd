using System.Collections.Generic;

namespace Widgets.Core
{
    /// <summary>
    /// The base of every widget that holds children or takes touches: only container views turn
    /// touches into gesture events. It places no child itself; layouts override OnLayout, which
    /// runs when the size or the list changes, when a child's constraints, visibility or size
    /// change, and on Layout().
    /// </summary>
    public class ContainerWidget : AWidget
    {
        public readonly BindableValue<WidgetCollection> WidgetsValue = new BindableValue<WidgetCollection>(new WidgetCollection());

        private WidgetCollection _attached;
        private bool _inLayout;
        private bool _layoutAgain;

        public ContainerWidget()
        {
            _attached = WidgetsValue.Value;
            _attached.Changed += WidgetsValue.RaiseChanged;
            WidgetsValue.Changed += OnWidgetsChanged;
            SizeValue.Changed += Layout;
        }

        public WidgetCollection Widgets
        {
            get => WidgetsValue.Value;
            set => WidgetsValue.Value = value;
        }

        public List<AGesture> Gestures { get; } = new List<AGesture>();

        public override IEnumerable<AWidget> InnerWidgets => Widgets;

        /// <summary>
        /// Lays the children out now. A request made while a pass runs (the container resizing
        /// itself, say) runs one more pass after it instead of nesting.
        /// </summary>
        public void Layout()
        {
            if (_inLayout)
            {
                _layoutAgain = true;
                return;
            }
            _inLayout = true;
            try
            {
                do
                {
                    _layoutAgain = false;
                    OnLayout();
                }
                while (_layoutAgain);
            }
            finally
            {
                _inLayout = false;
            }
        }

        protected virtual void OnLayout()
        {
        }

        /// <summary>
        /// Changes that a pass makes to its own children are its own doing and are not answered,
        /// else a child that resizes itself after being sized would start the pass again forever.
        /// </summary>
        internal void OnChildChanged()
        {
            if (!_inLayout)
            {
                Layout();
            }
        }

        private void OnWidgetsChanged()
        {
            foreach (var widget in _attached)
            {
                if (widget.Parent == this)
                {
                    widget.Parent = null;
                }
            }
            _attached.Changed -= WidgetsValue.RaiseChanged;
            _attached = Widgets;
            _attached.Changed += WidgetsValue.RaiseChanged;
            foreach (var widget in _attached)
            {
                widget.Parent = this;
            }
            Layout();
        }
    }
}
