namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// A parameter of the DTM's instance data or of the device, by name (its node path), with what its read answered.
    /// </summary>
    public class InstanceDataParameter
    {
        public string Name { get; set; }

        /// <summary>
        /// Untyped, so a caller must check the value's type before using it.
        /// </summary>
        public object Value { get; set; }
    }
}
