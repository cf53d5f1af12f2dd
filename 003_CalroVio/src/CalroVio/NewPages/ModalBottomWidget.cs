/*
 * Shows a bottom sheet over a half-transparent backdrop: a white rounded panel with a grab handle
 * and a vertical stack of content. The panel height follows the stack's size, and the bottom
 * padding adds SafeAreaBottom. A swipe-down gesture moves the panel while dragging, then either
 * hides the whole widget or snaps the panel back.
 */
using System;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class ModalBottomWidget : OverflowWidget
{
	private readonly VerticalStackWidget _vertical;

	public WidgetCollection Content { get => _vertical.Widgets; set => _vertical.Widgets = value; }

	public readonly BindableValue<float> SafeAreaBottom = new(0);

	public ModalBottomWidget()
	{
		var background = new ButtonWidget { BorderFillColor = (0, 0, 0, 127) };

		// Bottom = -6 pushes the lower rounded corners below the panel edge.
		var rounds = new BorderWidget { FillColor = (255, 255, 255), Radius = 6, Constraints = { Bottom = -6 } };
		var swiper = new BorderWidget { FillColor = 51u, Radius = 3, Constraints = { Size = (48, 5), Top = 8 } };

		_vertical = new VerticalStackWidget { Spacing = 16 };

		var panel = new OverflowWidget { Widgets = { rounds, swiper, _vertical }, Constraints = { Bottom = 0, UseActualHeight = true } };
		panel.Gestures.Add(new SwipeDownGesture(() => Visible = false, b => panel.Constraints.Bottom = b, () => panel.Height));

		Widgets = [background, panel];

		// Resets any drag offset on each visibility change, so a reopened sheet starts fully
		// raised.
		this.Subscribe(VisibleValue, () => panel.Constraints.Bottom = 0);
		this.Subscribe(SafeAreaBottom, val => _vertical.Padding = (24, 29, 24, 24 + val));
		this.Subscribe(_vertical.SizeValue, () => panel.Height = _vertical.Height);
	}

	private class SwipeDownGesture(Action hide, Action<float> setBottom, Func<float> getHeight) : AGesture
	{
		private bool _down;
		private float _downY;
		private float _bottom;

		public override void OnEvent(AGestureEvent gestureEvent)
		{
			switch (gestureEvent)
			{
				case FingerDownEvent down:
					_down = true;
					_downY = down.Y;
					_bottom = 0;
					setBottom(0);
					break;

				case FingerMoveEvent move when _down:
					// Finger Y grows downward, so moving down 20 lowers _bottom by 20; the clamp
					// below stops upward drags.
					_bottom -= move.Y - _downY;
					_downY = move.Y;
					if (_bottom > 0) _bottom = 0;
					setBottom(_bottom);
					break;

				case FingerUpEvent or FingerCancelEvent:
					_down = false;
					// With a panel height of 300, a release below -150 hides the sheet; otherwise
					// it snaps back to 0.
					if (_bottom < -0.5f * getHeight()) hide();
					else
					{
						_bottom = 0;
						setBottom(0);
					}
					break;
			}

			base.OnEvent(gestureEvent);
		}
	}
}
