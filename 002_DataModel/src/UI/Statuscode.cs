namespace Fdi.Ui
{
	public enum StatusCode
	{
		None,
		FailedToAcquireLock,
		PreparingModification,
		PreparingModificationFailed,
		CompletingModification,
		CompletingModificationFailed,
		WritingParameterToServerFailed
	}
}
