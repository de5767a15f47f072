namespace Fdi.Ui.View.Controls
{
    /// <summary>
    /// The width or height an EDD gives a layout item, from the smallest to the largest; <see cref="UidPanel"/> turns it into
    /// columns and height units.
    /// </summary>
    public enum UidSize
    {
        /// <summary>
        /// Values rise 0 to 7 in declared order; keep new sizes sorted by size.
        /// </summary>
        XXX_SMALLL,
        XX_SMALL,
        X_SMALL,
        SMALL,
        MEDIUM,
        LARGE,
        X_LARGE,
        XX_LARGE
    }
}
