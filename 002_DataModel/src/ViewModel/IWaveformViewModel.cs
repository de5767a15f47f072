using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// Disposable, so whoever creates an instance must dispose it. Property changes are reported
    /// through INotifyPropertyChanged.
    /// </summary>
    public interface IWaveformViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        ///     Gets the name of the waveform.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        string Name { get; }

        /// <summary>
        ///     Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        bool IsVisible { get; }

        /// <summary>
        ///     Gets a value indicating whether this instance has emphasis.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has emphasis; otherwise, <c>false</c>.
        /// </value>
        bool Emphasis { get; }

        string LineColorName { get; }

        /// <summary>
        ///     Gets the color of the line.
        /// </summary>
        /// <value>
        ///     The color of the line.
        /// </value>
        Color? LineColor { get; }

        /// <summary>
        /// Nullable, so callers must handle the case where no line type is set.
        /// </summary>
        LineTypeT? LineType { get; }

        /// <summary>
        ///     Gets the axis of the waveform.
        /// </summary>
        /// <value>
        ///     The axis.
        /// </value>
        IAxisViewModel VerticalAxis { get; }

        /// <summary>
        ///     Gets the waveform type.
        /// </summary>
        /// <value>
        ///     The type of the waveform.
        /// </value>
        WaveformType WaveformType { get; }

        HandlingT Handling { get; }

        bool IsReadOnly { get; }

        /// <summary>
        /// X and Y are exposed as IEnumerable, so consumers of this interface can only enumerate
        /// elements, not add or remove them.
        /// </summary>
        IEnumerable<IWaveformElementViewModel> X { get; }

        IEnumerable<IWaveformElementViewModel> Y { get; }

        IEnumerable<IWaveformCoordinateViewModel> KeyPoints { get; }

        IEnumerable<IWaveformCoordinateViewModel> XyDataPoints { get; }

        /// <summary>
        /// Change state is kept separately for X, Y, the key point X and Y values, and the waveform
        /// as a whole.
        /// </summary>
        IChangeStateInfo XChangeStateInfo { get; }

        IChangeStateInfo YChangeStateInfo { get; }

        IChangeStateInfo KeyPointXChangeStateInfo { get; }

        IChangeStateInfo KeyPointYChangeStateInfo { get; }

        IChangeStateInfo ChangeStateInfo { get; }
    }
}
