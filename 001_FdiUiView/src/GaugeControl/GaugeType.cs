namespace Fdi.Ui.View.GaugeControl
{
    /// <summary>
    /// The kinds of dial a <see cref="CircularGaugeControl"/> shows.
    /// </summary>
    public enum GaugeType
    {
        /// <summary>A round dial.</summary>
        FullGauge,

        /// <summary>A dial of about half a circle, its values shown beneath.</summary>
        HalfGauge
    }
}
