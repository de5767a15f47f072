/*
 * Immutable description of where content is laid out: the group nesting depth, and whether it sits
 * in a modal, a page, a table or a method UI.
 */
namespace Fdi.Ui.ViewModel
{
	public sealed class UidLayoutContext
	{
		#region Public surface area

		public UidLayoutContext(int groupNesting, bool isModal, bool isPage, bool isTable, bool isMethodUi)
		{
			GroupNesting = groupNesting;
			IsModal = isModal;
			IsPage = isPage;
			IsTable = isTable;
			IsMethodUi = isMethodUi;
		}

		public int GroupNesting { get; }
		public bool IsModal { get; }
		public bool IsPage { get; }
		public bool IsTable { get; }
		public bool IsMethodUi { get; }

		#endregion
	}
}
