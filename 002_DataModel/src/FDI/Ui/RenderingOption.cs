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
		RenderInline,
		RenderAccordingToReference = Allowed,
		RenderAccordingToDestination = Default,
		RenderModal = LinkToDisplayOnModalWindow,
		RenderInWindow = LinkToDisplayOnModelessWindow,
		RenderNotAllowed = None
	}
}
