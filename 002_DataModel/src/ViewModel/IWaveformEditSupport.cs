using System;

namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// Editing a value of a waveform: an element, or a coordinate of a key point.
    /// </summary>
    public interface IWaveformEditSupport
    {
        bool IsUpdatingServerValue { get; }

        ModificationState ModificationState { get; }

        double? ParseValue(string text);

        /// <summary>
        /// Prepare and Complete take the same Coordinate. Element values use Coordinate.None, and
        /// key points use X or Y.
        /// </summary>
        void PrepareModification(Coordinate coordinate, Action<Exception> continuation);

        void FailModification();

        void CompleteModification(Coordinate coordinate, double newValue, Action<Exception> continuation);
    }
}
