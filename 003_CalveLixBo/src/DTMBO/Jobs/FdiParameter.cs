using uFDI.Infrastructure.Datatypes;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// A device parameter as read from the FDI service: its node path and its value.
    /// </summary>
    public class FdiParameter
    {
        public string NodePath { get; set; }

        public DataValue Value { get; set; }
    }
}
