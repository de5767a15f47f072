using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using Fdi.Ui.DataModel;

namespace Fdi.Ui
{
    /// <summary>
    /// Parameters that define the layout rendering in the user interface
    /// </summary>
    public sealed class UidLayoutSettings
    {
        /// <summary>
        /// Create an instance of the class <see cref="UidLayoutSettings"/>
        /// </summary>
        /// <param name="canvasSettings">the canvas rendering settings</param>
        /// <param name="layoutRenderingSettings">the <see cref="LayoutRenderingSettings"/></param>
        public UidLayoutSettings(CanvasSettings canvasSettings, LayoutRenderingSettings layoutRenderingSettings)
        {
            // Only canvasSettings is checked. A null layoutRenderingSettings throws
            // NullReferenceException at its first read below instead of ArgumentNullException.
            if (canvasSettings == null)
            {
                throw new ArgumentNullException("canvasSettings");
            }

            // No range checks are repeated here. CanvasSettings has only a private, validating
            // constructor, so MinimumVisibleColumnCount already lies in [1, MaximumColumnCount],
            // MaximumGroupNesting is at least 1, and the double values are not negative.
            MaximumColumnCount = canvasSettings.MaximumColumnCount;
	        MinimumVisibleColumnCount = canvasSettings.MinimumVisibleColumnCount;
	        MinimumColumnWidth = canvasSettings.MinimumColumnWidth;
	        HeightUnit = canvasSettings.HeightUnit;
	        Gutter = canvasSettings.Gutter;
	        GapBetweenColumnItems = canvasSettings.GapBetweenColumnItems;
	        GapBetweenRows = canvasSettings.GapBetweenRows;
	        MaximumGroupNesting = canvasSettings.MaximumGroupNesting;
	        HorizontalSpaceOfGroupFrame = canvasSettings.HorizontalSpaceOfGroupFrame;
	        CanvasAlignment = canvasSettings.CanvasAlignment;
	        MinimumSupportedChartCycleTime = layoutRenderingSettings.MinimumSupportedChartCycleTime;
			DefaultChartCycleTime = layoutRenderingSettings.DefaultChartCycleTime;
	        DefaultChartLength = layoutRenderingSettings.DefaultChartLength;
	        DisplayBitEnumerationAsGroupBox = layoutRenderingSettings.DisplayBitEnumerationAsGroupBox;
	        DefaultOctetFormatString = layoutRenderingSettings.DefaultOctetFormatString;
	        // Regex does not override Equals or GetHashCode, so this dictionary compares its keys
	        // by reference. A lookup finds an entry only with the same Regex instance, not with a
	        // new Regex built from the same pattern. These three dictionaries are assigned by
	        // reference, not copied. Changes made through this object are therefore visible
	        // through layoutRenderingSettings and through any other instance built from it.
	        RootMenusDefaultStyles = layoutRenderingSettings.RootMenusDefaultStyles;
	        MenusRenderingSettings = layoutRenderingSettings.MenusRenderingSettings;
	        MenusRenderingSettingsInMenuDisplay =
		        layoutRenderingSettings.MenusRenderingSettingsInMenuDisplay;
        }

        /// <summary>
        /// Gets the maximum number of column used to display variables.
        /// </summary>
        public int MaximumColumnCount { get; }

		/// <summary>
		/// Gets the minimum Number of columns used to display variables.(Please consider that it is also the number of columns displayed when window has maximized)
        /// </summary>
		public int MinimumVisibleColumnCount { get; }

		/// <summary>
        /// Gets the minimum column width provided in avalon unit
        /// </summary>
        public double MinimumColumnWidth { get; }

        /// <summary>
        /// Gets the height for one unit in the grid layout (please see the documentation for further details)
        /// </summary>
        public double HeightUnit { get; }

        /// <summary>
        /// Gets the gap provided between columns
        /// </summary>
        public double Gutter { get; }

        /// <summary>
        /// Gets the gap in unit provided between items that are all placed within the same column
        /// </summary>
        public double GapBetweenColumnItems { get; }
        
	    /// <summary>
	    /// Gets the accepted gap between items.
	    /// </summary>
	    public double GapBetweenRows { get; }
        
	    /// <summary>
	    /// Gets the maximum group nesting that is supported (each nested group will have a smaller width than the previous one)
	    /// </summary>
	    public int MaximumGroupNesting { get; }

	    /// <summary>
	    /// Gets the horizontal space the group frame need at each side of the group box
	    /// </summary>
	    public double HorizontalSpaceOfGroupFrame { get; }

        /// <summary>
        /// Gets the way the content of a column should be aligned horizontally
        /// </summary>
        public HorizontalAlignment CanvasAlignment { get; }

        /// <summary>
        /// Gets the minimum supported chart cycle time
        /// </summary>
        public uint MinimumSupportedChartCycleTime { get; }

        /// <summary>
        /// Gets the default chart cycle time in [100ms]
        /// </summary>
        public uint DefaultChartCycleTime { get; }

        /// <summary>
        /// Gets the default chart length in [ms]
        /// </summary>
        public uint DefaultChartLength { get; }

        /// <summary>
		/// Gets a value indicating whether a bit enumeration should be displayed as group box frame
		/// </summary>
		public bool DisplayBitEnumerationAsGroupBox { get; }

		/// <summary>
		/// The default octet string formatting string
		/// </summary>
		public string DefaultOctetFormatString { get; }

		/// <summary>
		/// The menu filters and associated display options
		/// </summary>
		public Dictionary<Regex, MenuStyleT> RootMenusDefaultStyles { get; }

		/// <summary>
		/// Gets a dictionary of menus that can be displayed and the associated rendering style
		/// </summary>
		public Dictionary<MenuStyleT, MenuRenderingSettings> MenusRenderingSettings { get; }

		public Dictionary<MenuStyleT, MenuRenderingSettings> MenusRenderingSettingsInMenuDisplay { get; }

	    /// <summary>
	    /// The default Hart layout
	    /// </summary>
	    public static UidLayoutSettings HartLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
		    LayoutRenderingSettings.HartLayoutRenderingSettings);

	    /// <summary>
	    /// The default Profibus layout
	    /// </summary>
	    public static UidLayoutSettings ProfibusLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
		    LayoutRenderingSettings.ProfibusLayoutRenderingSettings);

	    /// <summary>
	    /// The default FF layout
	    /// </summary>
		public static UidLayoutSettings FoundationFieldbusLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
			LayoutRenderingSettings.FFAndISA100LayoutRenderingSettings);

		/// <summary>
		/// The default profinet layout
		/// </summary>
		public static UidLayoutSettings ProfinetLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
			LayoutRenderingSettings.ProfinetLayoutRenderingSettings);

		/// <summary>
		/// The default ISA100 layout
		/// </summary>
		public static UidLayoutSettings ISA100LayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
			LayoutRenderingSettings.FFAndISA100LayoutRenderingSettings);

		/// <summary>
		/// The default CommunicationServer layout
		/// </summary>
		public static UidLayoutSettings CommunicationServerLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
			LayoutRenderingSettings.GPEAndCSLayoutRenderingSettings);

		/// <summary>
		/// The default GPE layout
		/// </summary>
		public static UidLayoutSettings GenericLayoutSettings = new UidLayoutSettings(CanvasSettings.DefaultCanvasSettings,
			LayoutRenderingSettings.GPEAndCSLayoutRenderingSettings);
	}

    /// <summary>
    /// Define the layout that defines the placement of items within the user interface.
    /// </summary>
    /// <remarks>
    /// Two information are required to parametrize <see cref="CanvasSettings"/>:
    ///  - The UIC that specifies the window width;
    /// - The height (in avalon unit = points) of the containing window.
    /// These information are provided by two containers : CanvasScrollPresenter and CanvasControl.
    /// 
    /// In the follwing description the used model is as follows:
    /// 
    /// <code>
    ///                              1                           2                           3
    /// ~  0          |        | GU | CC | GG | CC | GG | CC | GU |        | 1   0         |
    /// b  0          |        |    |    |    |    |    |    |    |        | 2   0         |
    /// 
    /// G  ________________________________________________________________________________
    /// r              __ ___           ___ _____           ___ ___          
    /// i      Group 1 GF CC   Group 2  GF  CC   Group 3   GF  CC  
    /// d             |    |           |     |           |    |
    /// 
    /// D    +------+ +--GA-+           +--GA-+           +--GA-+ +------+ +------+
    ///      |Gr  0 | |     |           |     |           |     | |Gr 2  | |Gr 3  |
    /// e    |1  0  | |CC 0 |           |CC 0 |           |CC 0 | |0  0  | |0     |
    ///      |      | |     |           |     |           |     | |      | |      |
    /// v    |      | |     |           |     |           |     | |      | |      |
    /// .    |      | |     |           |     |           |     | |      | |      |
    /// i    |      | |     |           |     |           |     | |      | |      |
    /// c    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | |     |           |     |           |     | |      | |      |
    /// h    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | +--GA-+           +--GA-+           +--GA-+ +------+ +------+
    /// i    |      |     |           |     |           |     | |      | |      |
    /// g    |      |     |           |     |           |     | |      | |      |
    /// h    |      | CC 1|           |CC 1 |           |CC 1 | |      | |      |
    /// t    |      |     |           |     |           |     | |      | |      |
    ///      |      |     |           |     |           |     | |      | |      |
    /// 0    |      +-----+           +-----+           +-----+ +------+ +------+
    ///
    /// 3    +------+ +-----+           +-----+           +-----+ +------+ +------+
    ///      |Gr  0 | |     |           |     |           |     | |Gr 2  | |Gr 3  |
    /// 0    |1  1  | |CC 0 |           |CC 0 |           |CC 0 | |0  1  | |0     |
    ///      |      | |     |           |     |           |     | |      | |      |
    /// 0    |      | |     |           |     |           |     | |      | |      |
    /// .    |      | |     |           |     |           |     | |      | |      |
    /// i    |      | |     |           |     |           |     | |      | |      |
    /// c    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | |     |           |     |           |     | |      | |      |
    /// h    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | +-----+           +-----+           +-----+ +------+ +------+
    /// i    |      |     |           |     |           |     | |      | |      |
    /// g    |      |     |           |     |           |     | |      | |      |
    /// h    |      | CC 1|           |CC 1 |           |CC 1 | |      | |      |
    /// t    |      |     |           |     |           |     | |      | |      |
    ///      |      |     |           |     |           |     | |      | |      |
    /// 0    |      +-----+           +-----+           +-----+ +------+ +------+
    ///
    /// 
    /// 4    +------+                                           +------+ +------+
    ///      |Gr  0 |                                           |Gr 2  | |Gr 3  |
    /// 3    |1  2  |                                           |0  2  | |0     |
    ///      |      |                                           |      | |      |
    /// 3    |      |                                           |      | |      |
    /// .    |      |                                           |      | |      |
    /// i    |      |                                           |      | |      |
    /// c    |      |                                           |      | |      |
    /// e    |      |                                           |      | |      |
    /// h    |      |                                           |      | |      |
    /// e    |      +--+                                     +--+      | |      |
    /// i    |      |  |                                     |  |      | |      |
    /// g    |      |  |                                     |  |      | |      |
    /// h    |      |  |                                     |  |      | |      |
    /// t    |      |  |                                     |  |      | |      |
    ///      |      |  |                                     |  |      | |      |
    /// 0    +------+--+-------------------------------------+  +------+ +------+
    /// </code>
    /// 
    /// The signification is the following:
    /// 
    /// Block 1: <b>Gutter, Column, Group, Column, Group, Column, Gutter</b>.
    /// 
    /// Block 2: <b>|Group|Group|...(depending in group nesting (up to maximumGroupNesting)...</b>
    /// 
    /// Block 3: <b>+------+ +-----+           +-----+           +-----+ +------+ +------+</b>
    ///      |Gr  0 | |     |           |     |           |     | |Gr 2  | |Gr 3  |
    /// 0    |1  1  | |CC 0 |           |CC 0 |           |CC 0 | |0  1  | |0     |
    ///      |      | |     |           |     |           |     | |      | |      |
    /// 0    |      | |     |           |     |           |     | |      | |      |
    /// .    |      | |     |           |     |           |     | |      | |      |
    /// i    |      | |     |           |     |           |     | |      | |      |
    /// c    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | |     |           |     |           |     | |      | |      |
    /// h    |      | |     |           |     |           |     | |      | |      |
    /// e    |      | +-----+           +-----+           +-----+ +------+ +------+
    /// i    |      |     |           |     |           |     | |      | |      |
    /// g    |      |     |           |     |           |     | |      | |      |
    /// h    |      | CC 1|           |CC 1 |           |CC 1 | |      | |      |
    /// t    |      |     |           |     |           |     | |      | |      |
    ///      |      |     |           |     |           |     | |      | |      |
    /// 0    |      +-----+           +-----+           +-----+ +------+ +------+
    /// </remarks>
    public class CanvasSettings
    {
        /// <summary>
        /// Create an instance of the class <see cref="CanvasSettings"/>
        /// </summary>
        /// <param name="maximumColumnCount">The maximum number of column used to display variables.</param>
        /// <param name="minimumVisibleColumnCount">The minimum Number of columns used to display variables.(Please consider that it is also the number of columns displayed when window has maximized)</param>
        /// <param name="minimumColumnWidth">The minimum column width provided in avalon unit</param>
        /// <param name="heightUnit">The height expressed for one unit in the grid layout</param>
        /// <param name="gutter">The gap provided between columns</param>
        /// <param name="gapBetweenColumnItems">The gap provided between items that are all placed within the same column</param>
        /// <param name="gapBetweenRows">The accepted gap between items.</param>
        /// <param name="maximumGroupNesting">The maximum group nesting that is supported (each nested group will have a smaller width than the previous one)</param>
        /// <param name="horizontalSpaceOfGroupFrame">The horizontal space the group frame need at each side of the group box</param>
        /// <param name="canvasAlignment">the canvas content alignment</param>
        private CanvasSettings(int maximumColumnCount, int minimumVisibleColumnCount, double minimumColumnWidth, double heightUnit, double gutter, double gapBetweenColumnItems, double gapBetweenRows, int maximumGroupNesting, double horizontalSpaceOfGroupFrame, HorizontalAlignment canvasAlignment)
        {
            // The constructor is private, so only values chosen inside this class reach these
            // checks, such as the defaults (5, 1, 280.0, 40.0, 5.0, 5.0, 0.0, 2, 20.0, Stretch).
            // With maximumColumnCount 5, minimumVisibleColumnCount must be between 1 and 5, and 0
            // or 6 throws. Together the two conditions also force maximumColumnCount to be at
            // least 1.
            if ((1 > minimumVisibleColumnCount) || (maximumColumnCount < minimumVisibleColumnCount))
            {
                throw new ArgumentException("minimumVisibleColumnCount must be in Range [1; maximumColumnCount]");
            }

            // This check and the double checks that follow reject only negative values, so zero
            // passes.
            if (minimumColumnWidth < 0.0)
            {
                throw new ArgumentException("minimumColumnWidth must be > 0.0");
            }

            if (heightUnit < 0.0)
            {
                throw new ArgumentException("heightUnit must be > 0.0");
            }

            if (gutter < 0.0)
            {
                throw new ArgumentException("gapBetweenColumns must be > 0.0");
            }

            if (gapBetweenColumnItems < 0.0)
            {
                throw new ArgumentException("gapBetweenColumnItems must be > 0.0");
            }
            
            // Zero must pass here because the default settings use 0.0 for gapBetweenRows.
            if (gapBetweenRows < 0.0)
            {
            	throw new ArgumentException("gapBetweenRows must be > 0.0");
            }

            // Unlike the double checks, this one rejects zero, so at least one nesting level is
            // required. The default allows 2.
            if (maximumGroupNesting < 1)
            {
                throw new ArgumentException("maximumGroupNesting must be > 0");
            }

            if (horizontalSpaceOfGroupFrame < 0.0)
            {
                throw new ArgumentException("horizontalSpaceOfGroupFrame must be > 0");
            }

            MaximumColumnCount = maximumColumnCount;
            MinimumVisibleColumnCount = minimumVisibleColumnCount;
            MinimumColumnWidth = minimumColumnWidth;
            HeightUnit = heightUnit;
            Gutter = gutter;
            GapBetweenColumnItems = gapBetweenColumnItems;
            GapBetweenRows = gapBetweenRows;
            MaximumGroupNesting = maximumGroupNesting;
            HorizontalSpaceOfGroupFrame = horizontalSpaceOfGroupFrame;
            // CanvasAlignment is stored without a check, so any HorizontalAlignment value is kept,
            // including an integer cast to it outside the named members.
            CanvasAlignment = canvasAlignment;
        }

	    /// <summary>
	    /// Gets the maximum number of column used to display variables.
	    /// </summary>
	    public int MaximumColumnCount { get; }

	    /// <summary>
	    /// Gets the minimum Number of columns used to display variables.(Please consider that it is also the number of columns displayed when window has maximized)
	    /// </summary>
	    public int MinimumVisibleColumnCount { get; }

	    /// <summary>
	    /// Gets the minimum column width provided in avalon unit
	    /// </summary>
	    public double MinimumColumnWidth { get; }

	    /// <summary>
	    /// Gets the height for one unit in the grid layout (please see the documentation for further details)
	    /// </summary>
	    public double HeightUnit { get; }

	    /// <summary>
	    /// Gets the gap provided between columns
	    /// </summary>
	    public double Gutter { get; }

	    /// <summary>
	    /// Gets the gap in unit provided between items that are all placed within the same column
	    /// </summary>
	    public double GapBetweenColumnItems { get; }

	    /// <summary>
	    /// Gets the accepted gap between items.
	    /// </summary>
	    public double GapBetweenRows { get; }

	    /// <summary>
	    /// Gets the maximum group nesting that is supported (each nested group will have a smaller width than the previous one)
	    /// </summary>
	    public int MaximumGroupNesting { get; }

	    /// <summary>
	    /// Gets the horizontal space the group frame need at each side of the group box
	    /// </summary>
	    public double HorizontalSpaceOfGroupFrame { get; }

	    /// <summary>
	    /// Gets the way the content of a column should be aligned horizontally
	    /// </summary>
	    public HorizontalAlignment CanvasAlignment { get; }

	    /// <summary>
	    /// The default canvas settings
	    /// </summary>
        public static CanvasSettings DefaultCanvasSettings = new CanvasSettings(5, 1, 280.0, 40.0, 5.0, 5.0, 0.0, 2, 20.0, HorizontalAlignment.Stretch);
    }
}
