namespace Fdi.Ui.ViewModel
{
    public enum ModificationState
    {
        None,
        PreparingModification,
        ModificationPending,
        CompletingModification,
        ModificationFailed,
    }
}
