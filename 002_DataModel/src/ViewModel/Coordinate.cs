namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// The coordinate of a waveform point that is edited; an element value has none.
    /// </summary>
    public enum Coordinate
    {
        None,
        X,
        Y,
        /// <summary>
        /// Neither is an alias of None, so both compare equal.
        /// </summary>
        Neither = None,
    }
}
