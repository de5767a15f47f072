namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// The change state of an item, ordered from the best to the worst: an aggregate takes the worst of its children.
    /// </summary>
    public enum ChangeState
    {
        /// <summary>
        /// Declaration order is the ranking. Inserting or reordering members changes which state an
        /// aggregate reports.
        /// </summary>
        NotModified,
        Undefined,
        Written,
        Pending,
        Modified,
        WriteFailed,
        Warning,
        Error,

        // The names the views use for a value that is shown as it is (good) or as edited.
        None = NotModified,
        /// <summary>
        /// Aliases share a value, so converting one back to text may yield another of its names.
        /// </summary>
        Ok = NotModified,
        FULL = NotModified,
        Manual = NotModified,
        PARTIAL = Modified,
        Auto = Modified,
    }
}
