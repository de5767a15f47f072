namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// The change state of an item, ordered from the best to the worst: an aggregate takes the worst of its children.
    /// </summary>
    public enum ChangeState
    {
        NotModified,
        None,
        Undefined,
        Ok,
        Written,
        Pending,
        Modified,
        WriteFailed,
        Warning,
        Error,
        Auto,
        Manual,
        FULL,
        PARTIAL,
    }
}
