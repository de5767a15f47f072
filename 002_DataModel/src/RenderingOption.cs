namespace Fdi.Ui
{
	public enum RenderingOption
	{
		Allowed,
		Default,
		LinkToDisplayOnModalWindow,
		LinkToDisplayOnModelessWindow,
		DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow,
		None,

		// The names the views resolve a child menu's option by (LayoutUpdateHandler.ResolveStyle): the modal link
		// resolves to Panel, the Dialog style; the modeless links resolve to Window, a Dialog in a modal layout.
		RenderAccordingToReference = Allowed,
		RenderAccordingToDestination = Default,
		RenderInline = LinkToDisplayOnModalWindow,
		RenderModal = DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow,
		RenderInWindow = LinkToDisplayOnModelessWindow,
		RenderNotAllowed = None
	}
}
