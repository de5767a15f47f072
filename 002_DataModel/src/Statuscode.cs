/*
 * Status codes given to IStatusUi.ShowStatus.
 */
namespace Fdi.Ui
{
	public enum StatusCode
	{
		None,
		NoStatus = None,
		/// <summary>
		/// NoStatus equals None (0), so this member is 1, not 2.
		/// </summary>
		FailedToAcquireLock,
		PreparingModification,
		PreparingModificationFailed,
		CompletingModification,
		CompletingModificationFailed,
		WritingParameterToServerFailed
	}
}
