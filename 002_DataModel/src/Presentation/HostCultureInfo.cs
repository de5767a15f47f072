using System.Globalization;

namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// Hold the HostCulture with Data domain class
    /// </summary>
    internal class HostCultureInfo
    {
        /// <summary>
        /// Gets or sets HostCulture.It is acting as holder for hostdomain CultureInfo
        /// </summary>
        public static CultureInfo HostCulture { get; set; }
    }
}
