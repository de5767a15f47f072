/*
 * Bit enumeration parameter exposing its item view models and a nullable unsigned 64-bit current
 * value.
 */
using System.Collections.Generic;

namespace Fdi.Ui.ViewModel
{
    public interface IBitEnumerationViewModel : IParameterViewModelBase
    {
        IEnumerable<IBitEnumerationItemViewModel> BitEnumDescriptions { get; }

        ulong? CurrentValue { get; }
    }
}
