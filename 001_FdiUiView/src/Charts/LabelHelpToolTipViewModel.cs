namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// Basic tool tip for charts where there is only a label and a help
    /// string.
    /// </summary>
    /// <seealso cref="string" />
    internal class LabelHelpToolTipViewModel
    {
        #region fields

        private readonly string _label;
        private readonly string _help;

        #endregion

        #region constructor

        /// <summary>
        /// Immutable and raises no change notifications. Either value may be null, and the tooltip
        /// only opens if at least one is non-empty.
        /// </summary>
        public LabelHelpToolTipViewModel(string label,string help)
        {
            _label = label;
            _help = help;
        }

        #endregion

        #region members

        public string Label => _label;

        public string Help => _help;

        #endregion
    }
}
