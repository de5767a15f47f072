// Stand-in for the maker's uFDI.Infrastructure framework (uDTMList<T>), which can't be had: see README.md.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace uFDI.Infrastructure.Datatypes
{
    /// <summary>The framework's list, carried over WCF.</summary>
    [CollectionDataContract(Namespace = DataValue.Namespace)]
    public class uDTMList<T> : List<T>
    {
        public uDTMList()
        {
        }

        public uDTMList(IEnumerable<T> items) : base(items)
        {
        }

        public uDTMList(params T[] items) : base(items)
        {
        }
    }
}
