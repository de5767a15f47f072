namespace Fdi.Ui
{
	public enum RenderingOption
	{
		Allowed,
		Default,
		LinkToDisplayOnModalWindow,
		LinkToDisplayOnModelessWindow,
		DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow,
		None
	}
}
