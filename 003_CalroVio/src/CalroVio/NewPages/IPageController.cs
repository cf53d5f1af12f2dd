using Widgets;

namespace CalroVio.NewPages {
	/// <summary>
	/// Used to create specialized UI interface for the page content and to release page resources.
	/// </summary>
	public interface IPageController {
		/// <summary>
		/// The widget that shows the page content.
		/// </summary>
		PageWidgetBase Page { get; }
		/// <summary>
		/// Handles a hardware close request for the page.
		/// </summary>
		public bool HardwareClose();
	}
}
