using System;

namespace Fdi.Ui.View.Controls
{
    /// <summary>
    /// A child of a <see cref="UidPanel"/> that lays out its own items in columns (a group, a tab view, an image):
    /// the panel gives it the columns it asks for.
    /// </summary>
    public interface IIntegratedUidLayout
    {
        /// <summary>Whether the item takes a row of its own.</summary>
        bool SpanRow { get; }

        /// <summary>The columns the item needs; null where it does not say.</summary>
        int? ColumnCount { get; }

        /// <summary>Raised when <see cref="ColumnCount"/> changes.</summary>
        event EventHandler ColumnCountChanged;
    }
}
