using System.Windows;

namespace Fdi.Ui.View.Controls
{
    /// <summary>
    /// The kinds of <see cref="UidBreak"/>.
    /// </summary>
    public enum BreakType
    {
        /// <summary>The next item starts a new row.</summary>
        RowBreak,

        /// <summary>The next item starts the next column of the row.</summary>
        ColumnBreak
    }

    /// <summary>
    /// A break among the children of a <see cref="UidPanel"/>: it shows nothing and moves the items after it to the next row or column.
    /// </summary>
    public class UidBreak : FrameworkElement
    {
        /// <summary>
        /// Defaults to RowBreak; a ColumnBreak becomes a row break when the next column would reach
        /// MaxColumns.
        /// </summary>
        public BreakType Type { get; set; }
    }
}
