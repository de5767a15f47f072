namespace Fdi.Ui
{
    /// <summary>
    /// The supported UID Runtines
    /// </summary>
    public class FdiRuntimeIdentifier
    {
        /// <summary>
        /// Being const, these strings are compiled into the calling code, so changing one requires
        /// the callers to be rebuilt.
        /// </summary>
        public const string FdiHtml1 = "FdiHtml1";
        public const string NetFrameworkClr4 = ".NET Framework CLR4";
    }
}
