using Fdi.Ui.DataModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Fdi.Ui
{
    // Class that contains Layout Rendering settings:
    // Basic settings that define the characteristics of the Layout Renderer in a given Protocol.
    // They include:
    //     - Menu rendering settings: The menu style to display according to the type of menu and the parent menu in which it is displayed,
    //     - Default rendering settings: The default rendering style that the manufacturer wants to be used.
    //     - Rendering Setting in MenuDisplay: What to do if the parent menu is the root menu and the device supports MenuDisplay

    // One shared instance per protocol is exposed through the static properties
    public class LayoutRenderingSettings
    {
        // This dictionary defines for each type of manufacturer menu, the style of display specified by default in the specifications
        // This ensures that a predefined style is always applied, even if the manufacturer omits to specify it in their Menu
        static private readonly Dictionary<MenuStyleT, MenuRenderingSettings> _defaultMenusRenderingSettings;

        // Menu settings specific to the HART Protocol
        static private readonly Dictionary<MenuStyleT, MenuRenderingSettings> _hartMenusRenderingSettings;

        // Menu settings specific to the HART Protocol in Menu display
        static private readonly Dictionary<MenuStyleT, MenuRenderingSettings> _hartMenusRenderingSettingsInMenuDisplay;

        // Static constructor that creates the rendering settings passed to the constructor for each Layout rendering type
        static LayoutRenderingSettings()
        {
            // This single table backs both menu properties of four protocol instances. Editing an
            // entry in it changes rendering for Profibus, FF and ISA100, Profinet and GPE and CS
            // at once.
            _defaultMenusRenderingSettings = CreateDefaultMenuRenderingSettings();
            // Hart gets its own tables, so its rules can differ without touching the other
            // protocols. Both must exist before the Hart instance is created.
            _hartMenusRenderingSettings = CreateHartMenusRenderingSettings();
            _hartMenusRenderingSettingsInMenuDisplay = CreateHartMenusRenderingSettingsInMenuDisplay();

            // These five instances are built only after the three menu tables above are assigned,
            // because each Create method reads those static fields. Static readonly fields stay
            // null until this constructor assigns them, so moving these lines higher would hand
            // null tables to the instances. The constructor runs once, before first use of any
            // static member.
            HartLayoutRenderingSettings = CreateHartLayoutRenderingSettings();
            ProfibusLayoutRenderingSettings = CreateProfibusLayoutRenderingSettings();
            FFAndISA100LayoutRenderingSettings = CreateFFAndISA100LayoutRenderingSettings();
            ProfinetLayoutRenderingSettings = CreateProfinetLayoutRenderingSettings();
            GPEAndCSLayoutRenderingSettings = CreateCSAndGPELayoutRenderingSettings();
        }

        // Initialize the members with the values passed as parameters
        private LayoutRenderingSettings(
            uint minimumSupportedChartCycleTime,
            uint defaultChartCycleTime,
            uint defaultChartLength,
            bool displayBitEnumerationAsGropBox,
            string defaultOctetFormatString,
            Dictionary<Regex, MenuStyleT> rootMenusDefaultStyles,
            Dictionary<MenuStyleT, MenuRenderingSettings> menusRenderingSettings,
            Dictionary<MenuStyleT, MenuRenderingSettings> menusRenderingSettingsInMenuDisplay)
        {
            // Arguments are stored as passed, with no check and no copy. The dictionaries are the
            // static tables themselves, so a change made through one instance's property shows in
            // every instance built from the same table. Nothing checks that the default cycle time
            // is at least the minimum: Hart sets both to 1000, and the others pass a minimum of 0.
            MinimumSupportedChartCycleTime = minimumSupportedChartCycleTime;
            DefaultChartCycleTime = defaultChartCycleTime;
            DefaultChartLength = defaultChartLength;
            DisplayBitEnumerationAsGroupBox = displayBitEnumerationAsGropBox;
            DefaultOctetFormatString = defaultOctetFormatString;
            // The root-style dictionary is the only one built fresh for each instance, so root
            // styles are never shared between protocols, unlike the menu tables.
            RootMenusDefaultStyles = rootMenusDefaultStyles;
            MenusRenderingSettings = menusRenderingSettings;
            MenusRenderingSettingsInMenuDisplay = menusRenderingSettingsInMenuDisplay;
        }

        // Minimum value for chart cycles supported
        public uint MinimumSupportedChartCycleTime { get; }

        // Default value for chart cycles
        public uint DefaultChartCycleTime { get; }

        // Default value for chart duration
        public uint DefaultChartLength { get; }

        // Tell how bit enumeration should be rendered : checkbox group or maskedEditBox?
        public bool DisplayBitEnumerationAsGroupBox { get; }

        // The default octet format, as defined in the Protocol specifications
        public string DefaultOctetFormatString { get; }

        // Attribute that associates a Regex with a default style.
        // If a root Menu has no specified style, we'll look for the regex
        // that corresponds to its UID to determine the style to apply.
        public Dictionary<Regex, MenuStyleT> RootMenusDefaultStyles { get; }

        // Attribute that associates each MenuStyleT with a set of Rendering settings
        public Dictionary<MenuStyleT, MenuRenderingSettings> MenusRenderingSettings { get; }

        // Attribute that associates each MenuStyleT with a set of Rendering settings when root menu is rendered in Menu display
        public Dictionary<MenuStyleT, MenuRenderingSettings> MenusRenderingSettingsInMenuDisplay { get; }

        // Hart static layout rendering settings instance
        public static LayoutRenderingSettings HartLayoutRenderingSettings { get; }

        // FF and ISA100 rendering settings instance
        public static LayoutRenderingSettings FFAndISA100LayoutRenderingSettings { get; }

        // Profibus rendering settings instance
        public static LayoutRenderingSettings ProfibusLayoutRenderingSettings { get; }

        // Profinet rendering settings instance
        public static LayoutRenderingSettings ProfinetLayoutRenderingSettings { get; }

        // GPE and CS rendering settings instance
        public static LayoutRenderingSettings GPEAndCSLayoutRenderingSettings { get; }

        // Create Hart suggest Rendering settings
        private static LayoutRenderingSettings CreateHartLayoutRenderingSettings()
        {
            // Each Create call builds its own root-style dictionary. Only the menu tables passed
            // alongside it are shared.
            var rootMenusDefaultStyles = GetRootMenusDefaultStylesForHart();

            // Hart is the only protocol with a minimum chart cycle time above zero (1000, equal to
            // its default), with bit enumerations shown as a group box, and with separate tables
            // for menu display. Chart length 600000 is 600 times the default cycle time of 1000,
            // the same figures in every protocol.
            return new LayoutRenderingSettings(1000, 1000, 600000, true, "#x", rootMenusDefaultStyles, _hartMenusRenderingSettings, _hartMenusRenderingSettingsInMenuDisplay);
        }

        // Create Profibus suggest Rendering settings
        private static LayoutRenderingSettings CreateProfibusLayoutRenderingSettings()
        {
            var rootMenusDefaultStyles = GetRootMenusDefaultStylesForProfibus();

            // Profibus passes the same default table for both menu parameters.
            // MenusRenderingSettings and MenusRenderingSettingsInMenuDisplay are therefore one
            // object here, and the same object held by the FF and ISA100, Profinet and GPE and CS
            // instances.
            return new LayoutRenderingSettings(0, 1000, 600000, false, "#x", rootMenusDefaultStyles, _defaultMenusRenderingSettings, _defaultMenusRenderingSettings);
        }

        // Create FF and ISA100 suggest Rendering settings
        private static LayoutRenderingSettings CreateFFAndISA100LayoutRenderingSettings()
        {
            var rootMenusDefaultStyles = GetRootMenusDefaultStylesForFoundationFieldbus();

            // FF and ISA100 is the only protocol whose default octet format is "X"; every other
            // protocol uses "#x".
            return new LayoutRenderingSettings(0, 1000, 600000, false, "X", rootMenusDefaultStyles, _defaultMenusRenderingSettings, _defaultMenusRenderingSettings);
        }

        // Create Profinet suggest Rendering settings
        private static LayoutRenderingSettings CreateProfinetLayoutRenderingSettings()
        {
            var rootMenusDefaultStyles = GetRootMenusDefaultStylesForProfinet();

            return new LayoutRenderingSettings(0, 1000, 600000, false, "#x", rootMenusDefaultStyles, _defaultMenusRenderingSettings, _defaultMenusRenderingSettings);
        }

        // Create GPE/CS suggest Rendering settings
        private static LayoutRenderingSettings CreateCSAndGPELayoutRenderingSettings()
        {
            // GPE and CS use the FDI standard root menus with no additions, the same content as
            // Profinet.
            var rootMenusDefaultStyles = GetFdiStandardRootMenusDefaultStyles();

            return new LayoutRenderingSettings(0, 1000, 600000, false, "#x", rootMenusDefaultStyles, _defaultMenusRenderingSettings, _defaultMenusRenderingSettings);
        }

        // Returns a dictionnary that associate a regex with the default menu style to apply for each base menu in HART
        private static Dictionary<Regex, MenuStyleT> GetRootMenusDefaultStylesForHart()
        {
            // Keys are Regex objects compared by reference. A style can't be found by building a
            // new Regex with the same pattern, so every pattern has to be tested against the UID.
            // Patterns carry no anchors and match anywhere in a UID. The leading slash keeps
            // "/root_menu/UID" from matching "/device_root_menu/UID", because the character before
            // "root_menu" there is an underscore. Hart maps "/root_menu/UID" and the hh menus to
            // Table, and both offline menus to Window, where the FDI standard set maps offline to
            // Table.
            return new Dictionary<Regex, MenuStyleT>()
            {
                // HART standard menus
                { new Regex("/root_menu/UID"), MenuStyleT.Table },
                { new Regex("/device_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/diagnostic_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/process_variables_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/maintenance_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/offline_root_menu/UID"), MenuStyleT.Window },
                { new Regex("/hh_device_root_menu/UID"), MenuStyleT.Table },     // hh menus
                { new Regex("/hh_diagnostic_root_menu/UID"), MenuStyleT.Table }, // hh menus
                { new Regex("/hh_process_variable_root_menu/UID"), MenuStyleT.Table }, // hh menus
                { new Regex("/upload_varaibles/UID"), MenuStyleT.Window }, // hh menus

                // Legacy 
                { new Regex("/Legacy_offline_root_menu/UID"), MenuStyleT.Window }
            };
        }

        // Returns a dictionnary that associate a regex with the default menu style to apply for each base menu in Foundation Fieldbus
        private static Dictionary<Regex, MenuStyleT> GetRootMenusDefaultStylesForFoundationFieldbus()
        {
            // "(.*)" also matches slashes, so "/device_root_menu(.*)/UID" accepts
            // "/device_root_menu/UID", "/device_root_menu_2/UID" and "/device_root_menu/x/y/UID".
            // "/(.*)Menu_Top(.*)/UID" accepts any UID that has Menu_Top after some slash and ends
            // in "/UID", e.g. "/Blocks/AI/Menu_Top_AI/UID". Patterns can overlap, and where
            // overlapping patterns give different styles, the order in which the caller walks this
            // dictionary decides. Offline maps to Table here, while the legacy root maps to
            // Window.
            return new Dictionary<Regex, MenuStyleT>()
            {
                // Foundation Fieldbus standard menus
                { new Regex("/device_root_menu(.*)/UID"), MenuStyleT.Menu },
                { new Regex("/diagnostic_root_menu(.*)/UID"), MenuStyleT.Menu },
                { new Regex("/process_variables_root_menu(.*)/UID"), MenuStyleT.Menu },
                { new Regex("/maintenance_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/offline_root_menu/UID"), MenuStyleT.Table },
                { new Regex("/hh_device_root_menu/UID"), MenuStyleT.Table },
                { new Regex("/hh_diagnostic_root_menu/UID"), MenuStyleT.Table },
                { new Regex("/hh_process_variable_root_menu/UID"), MenuStyleT.Table },

                { new Regex("/(.*)Menu_Top(.*)/UID"), MenuStyleT.Menu }, // ISA menus

                // Legacy 
                { new Regex("/Legacy_root_menu/UID"), MenuStyleT.Window },
                { new Regex("/Blocks/(.*)/Legacy_offline_root_menu/UID"), MenuStyleT.Table }
        };
        }

        // Returns a dictionnary that associate a regex with the default menu style to apply for each base menu in Profibus
        private static Dictionary<Regex, MenuStyleT> GetRootMenusDefaultStylesForProfibus()
        {
            // Profibus starts with its own five root menus and then adds the five FDI standard
            // ones, ten entries in all.
            Dictionary<Regex, MenuStyleT> rootMenusDefaultStyles = new Dictionary<Regex, MenuStyleT>()
            {
                // FDI Standard menus
                { new Regex("/Menu_Main_Maintenance/UID"), MenuStyleT.Menu },
                { new Regex("/Menu_Main_Specialist/UID"), MenuStyleT.Menu },
                { new Regex("/OnlineWindow_display/UID"), MenuStyleT.Window },
                { new Regex("/Table_Main_Maintenance/UID"), MenuStyleT.Table },
                { new Regex("/Table_Main_Specialist/UID"), MenuStyleT.Table },

            };

            // New Regex objects are built on every call, so Profibus shares no pattern objects
            // with Profinet or GPE and CS.
            var standardRootMenus = GetFdiStandardRootMenusDefaultStyles();

            foreach (var rootMenu in standardRootMenus)
            {
                // Add throws on a duplicate key. Regex does not override equality, however, so
                // keys compare by reference: a pattern present in both lists would be added twice
                // rather than throw.
                rootMenusDefaultStyles.Add(rootMenu.Key, rootMenu.Value);
            }

            // The merged dictionary is copied into a new one, so the caller gets its own
            // dictionary holding the same ten Regex objects.
            return new Dictionary<Regex, MenuStyleT>(rootMenusDefaultStyles);
        }

        // Returns a dictionnary that associate a regex with the default menu style to apply for each base menu in Profinet
        private static Dictionary<Regex, MenuStyleT> GetRootMenusDefaultStylesForProfinet()
        {
            // Profinet has exactly the FDI standard root menus. A new dictionary is returned on
            // each call, so Profinet and GPE and CS hold equal content in separate objects.
            return GetFdiStandardRootMenusDefaultStyles();
        }

        // Returns a dictionnary that associate a regex with the default menu style to apply for each FDI standard base menu
        private static Dictionary<Regex, MenuStyleT> GetFdiStandardRootMenusDefaultStyles()
        {
            // Without anchors, these also match a segment deeper in a path:
            // "/Blocks/AI/device_root_menu/UID" matches "/device_root_menu/UID". Offline maps to
            // Table here, whereas Hart maps it to Window.
            return new Dictionary<Regex, MenuStyleT>()
            {
                // FDI Standard menus
                { new Regex("/device_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/diagnostic_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/process_variables_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/maintenance_root_menu/UID"), MenuStyleT.Menu },
                { new Regex("/offline_root_menu/UID"), MenuStyleT.Table },
            };
        }

        // Creates _defaultMenusRenderingSettings dictionnary
        private static Dictionary<MenuStyleT, MenuRenderingSettings> CreateDefaultMenuRenderingSettings()
        {
            // Each entry holds display style, toggle display style, child-menu rules and
            // child-content rules, in that order. Every entry calls its getters anew, so no two
            // entries share a rule dictionary, even when the same getter supplies both. By default
            // a Menu displays as Dialog and toggles to Menu. Collection, Record and ItemArray take
            // Group's rules, so editing the Group getters changes all four. EditDisplay has no
            // entry, so a menu whose own style is EditDisplay finds no settings here.
            return new Dictionary<MenuStyleT, MenuRenderingSettings>()
            {
                // render a menu as a menu
                {
                    MenuStyleT.Menu,
                    new MenuRenderingSettings(
                        MenuStyleT.Dialog,
                        MenuStyleT.Menu,
                        GetChildMenuRenderingSettingsForMenu(),
                        GetChildContentRenderingSettingsForMenu()
                    )
                },

                // render a menu as a dialog
                {
                    MenuStyleT.Dialog,
                    new MenuRenderingSettings(
                        MenuStyleT.Page,
                        MenuStyleT.Page,
                        GetChildMenuRenderingSettingsForDialog(),
                        GetChildContentRenderingSettingsForDialog()
                    )
                },

                // render a menu as a window
                {
                    MenuStyleT.Window,
                    new MenuRenderingSettings(
                        MenuStyleT.Page,
                        MenuStyleT.Page,
                        GetChildMenuRenderingSettingsForWindow(),
                        GetChildContentRenderingSettingsForWindow()
                    )
                },

                // render a menu as a Page
                {
                    MenuStyleT.Page,
                    new MenuRenderingSettings(
                        MenuStyleT.Group,
                        MenuStyleT.Group,
                        GetChildMenuRenderingSettingsForPage(),
                        GetChildContentRenderingSettingsForPage()
                    )
                },

                // render a menu as a Group
                {
                    MenuStyleT.Group,
                    new MenuRenderingSettings(
                        MenuStyleT.Group,
                        MenuStyleT.Group,
                        GetChildMenuRenderingSettingsForGroup(),
                        GetChildContentRenderingSettingsForGroup()
                        )
                },

                // render a menu as a Table
                {
                    MenuStyleT.Table,
                    new MenuRenderingSettings(
                        MenuStyleT.Table,
                        MenuStyleT.Table,
                        GetChildMenuRenderingSettingsForTable(),
                        GetChildContentRenderingSettingsForTable()
                    )
                },

                // rendering settings for the Collection style
                {
                    MenuStyleT.Collection, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroup(),
                        GetChildContentRenderingSettingsForGroup()
                        )
                },

                 // rendering settings for the Record style
                {
                    MenuStyleT.Record, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroup(),
                        GetChildContentRenderingSettingsForGroup()
                        )
                },

                // rendering settings for the ItemArray style
                {
                    MenuStyleT.ItemArray, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroup(),
                        GetChildContentRenderingSettingsForGroup()
                        )
                },
            };
        }

        // Returns the settings for rendering a Menu inside another Menu
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForMenu()
        {
            // Every child-menu table lists the same ten styles, in both the default and the Hart
            // sets. A value added to MenuStyleT needs an entry in each of them, or lookups for it
            // find nothing. Among default parents, only Menu turns a Table child into a modeless
            // link, turns an ItemArray child into None, and gives Group children Default; the
            // other parents allow all three.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                           // Nested menu -> allowed on the same window
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },      // Menu in dialog inside menu -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },   // Menu in window inside menu -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                           // Page -> automatically rendered as group
                { MenuStyleT.Group, RenderingOption.Default },                          // Group -> allowed on the same window
                { MenuStyleT.Table, RenderingOption.LinkToDisplayOnModelessWindow },    // Table -> link to display on modeless window
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                    // EditDisplay inside menu -> allowed on the same window
                { MenuStyleT.Record, RenderingOption.Default },                         // Record as Group inside menu -> allowed on the same window
                { MenuStyleT.Collection, RenderingOption.Default },                     // Collection as Group inside menu -> allowed on the same window
                { MenuStyleT.ItemArray, RenderingOption.None }                          // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Dialog
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForDialog()
        {
            // Dialog and Window parents carry identical rules in separate dictionaries. They
            // differ from Page and Group parents only in allowing a Page child instead of mapping
            // it to Default.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                           // Menu inside dialog -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },      // Menu in dialog inside dialog -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },   // Menu in window inside dialog -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Allowed },                           // Page inside dialog -> allowed
                { MenuStyleT.Group, RenderingOption.Allowed },                          // Group inside dialog -> allowed
                { MenuStyleT.Table, RenderingOption.Allowed },                          // Table inside dialog -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                    // EditDisplay inside dialog -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                         // Record as Group inside dialog -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                     // Collection as Group inside dialog -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                       // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Window
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForWindow()
        {
            // Entry for entry the same as the Dialog table, in a separate dictionary, so either
            // can change without affecting the other.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                           // Menu inside window -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },      // Menu in dialog inside window -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },   // Menu in window inside window -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Allowed },                           // Page inside window -> allowed
                { MenuStyleT.Group, RenderingOption.Allowed },                          // Group inside window -> allowed
                { MenuStyleT.Table, RenderingOption.Allowed },                          // Table inside window -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                    // EditDisplay inside window -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                         // Record as Group inside window -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                     // Collection as Group inside window -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                       // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Page
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForPage()
        {
            // The same as the Window table except for a Page child, which maps to Default here
            // rather than Allowed.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                           // Menu inside Page -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },      // Menu in dialog inside Page -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },   // Menu in window inside Page -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                           // Page inside Page -> automatically rendered as group
                { MenuStyleT.Group, RenderingOption.Allowed },                          // Group inside Page -> allowed
                { MenuStyleT.Table, RenderingOption.Allowed },                          // Table inside Page -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                    // EditDisplay inside Page -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                         // Record as Group inside Page -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                     // Collection as Group inside Page -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                       // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Group
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForGroup()
        {
            // The same entries as the Page table.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                           // Menu inside Group -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },      // Menu in dialog inside Group -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },   // Menu in window inside Group -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                            // Page inside Group -> automaticallly rendered as group
                { MenuStyleT.Group, RenderingOption.Allowed },                          // Group inside Group -> allowed
                { MenuStyleT.Table, RenderingOption.Allowed },                          // Table inside Group -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                    // EditDisplay inside Group -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                         // Record as Group inside Group -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                     // Collection as Group inside Group -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                       // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Table
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForTable()
        {
            // Table is the only default parent that maps Menu, Group, Record and Collection
            // children to Default, while it still allows Table, EditDisplay and ItemArray
            // children. Dialog and Window children keep the same modal and modeless links as under
            // every other parent.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Default },                                   // Menu inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },              // Menu in dialog inside Table -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },           // Menu in window inside Table -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                                   // Page inside Table -> automatically rendered as group (same as rendering a page inside a menu?)
                { MenuStyleT.Group, RenderingOption.Default },                                  // Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Table, RenderingOption.Allowed },                                  // Table inside Table -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside Table -> allowed
                { MenuStyleT.Record, RenderingOption.Default },                                 // Record as Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Collection, RenderingOption.Default },                             // Collection as Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                               // unmanaged
            };
        }

        // Returns the settings for rendering content inside a Menu
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForMenu()
        {
            // Every content table lists the same ten ContentType values, so a new content type
            // needs an entry in each. In a default Menu, variables, graphs, charts, grids and
            // images become modal links, and row and column breaks are None. Static text, methods
            // and plugins are the only content placed directly.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.LinkToDisplayOnModalWindow },   // Menu contains variable -> render variable links on modal windows
                { ContentType.Graph, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains graph -> render graph links on modal window
                { ContentType.Chart, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains chart -> render chart links on modal window
                { ContentType.Grid, RenderingOption.LinkToDisplayOnModalWindow },       // Menu contains grid -> render grid links on modal window
                { ContentType.Image, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains image -> render image links on modal window
                { ContentType.StaticText, RenderingOption.Allowed },                    // Menu contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Menu contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Menu contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.None },                         // Menu contains rowbreak -> not allowed
                { ContentType.Columnbreak, RenderingOption.None },                      // Menu contains columnbreak -> not allowed
            };
        }

        // Returns the settings for rendering content inside a Dialog
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForDialog()
        {
            // All ten content types are Allowed. The Dialog, Window, Page and Group content tables
            // are identical, each in its own dictionary.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Dialog contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Dialog contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Dialog contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Dialog contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Dialog contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Dialog contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Dialog contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Dialog contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Dialog contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Dialog contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Window
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForWindow()
        {
            // Identical to the Dialog content table.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Window contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Window contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Window contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Window contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Window contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Window contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Window contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Window contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Window contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Window contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Page
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForPage()
        {
            // Identical to the Dialog content table.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Page contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Page contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Page contains Chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Page contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Page contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Page contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Page contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Page contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Page contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Page contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Group
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForGroup()
        {
            // Identical to the Dialog content table. Collection, Record and ItemArray parents use
            // these rules as well.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Group contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Group contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Group contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Group contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Group contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Group contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Group contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Group contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Group contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Group contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Table
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForTable()
        {
            // The same as the default Menu content table except that variables are Allowed rather
            // than links. Visual content still becomes modal links, and breaks stay None.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Table contains variable -> allowed
                { ContentType.Graph, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains graph -> render graph links on modal window
                { ContentType.Chart, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains chart -> render chart links on modal window
                { ContentType.Grid, RenderingOption.LinkToDisplayOnModalWindow },       // Table contains grid -> render grid links on modal window
                { ContentType.Image, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains image -> render image links on modal window
                { ContentType.StaticText, RenderingOption.Allowed },                    // Table contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Table contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Table contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.None },                         // Table contains rowbreak -> not allowed
                { ContentType.Columnbreak, RenderingOption.None },                      // Table contains columnbreak -> not allowed
            };
        }

        // Creates _hartMenusRenderingSettings dictionnary
        private static Dictionary<MenuStyleT, MenuRenderingSettings> CreateHartMenusRenderingSettings()
        {
            // Same layout as the default table, but with the Hart getters. A Hart Menu displays
            // and toggles as Menu, where the default table displays it as Dialog. Collection,
            // Record and ItemArray again reuse Group's Hart rules.
            return new Dictionary<MenuStyleT, MenuRenderingSettings>()
            {
                // render a menu as a menu
                {
                    MenuStyleT.Menu,
                    new MenuRenderingSettings(
                        MenuStyleT.Menu,
                        MenuStyleT.Menu,
                        GetChildMenuRenderingSettingsForMenuInHart(),
                        GetChildContentRenderingSettingsForMenuInHart()
                    )
                },

                // render a menu as a dialog
                {
                    MenuStyleT.Dialog,
                    new MenuRenderingSettings(
                        MenuStyleT.Page,
                        MenuStyleT.Page,
                        GetChildMenuRenderingSettingsForDialogInHart(),
                        GetChildContentRenderingSettingsForDialogInHart()
                    )
                },

                // render a menu as a window
                {
                    MenuStyleT.Window,
                    new MenuRenderingSettings(
                        MenuStyleT.Page,
                        MenuStyleT.Page,
                        GetChildMenuRenderingSettingsForWindowInHart(),
                        GetChildContentRenderingSettingsForWindowInHart()
                    )
                },

                // render a menu as a Page
                {
                    MenuStyleT.Page,
                    new MenuRenderingSettings(
                        MenuStyleT.Group,
                        MenuStyleT.Group,
                        GetChildMenuRenderingSettingsForPageInHart(),
                        GetChildContentRenderingSettingsForPageInHart()
                    )
                },

                // render a menu as a Group
                {
                    MenuStyleT.Group,
                    new MenuRenderingSettings(
                        MenuStyleT.Group,
                        MenuStyleT.Group,
                        GetChildMenuRenderingSettingsForGroupInHart(),
                        GetChildContentRenderingSettingsForGroupInHart()
                        )
                },

                // render a menu as a Table
                {
                    MenuStyleT.Table,
                    new MenuRenderingSettings(
                        MenuStyleT.Table,
                        MenuStyleT.Table,
                        GetChildMenuRenderingSettingsForTableInHart(),
                        GetChildContentRenderingSettingsForTableInHart()
                    )
                },

                // rendering settings for the Collection style
                {
                    MenuStyleT.Collection, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroupInHart(),
                        GetChildContentRenderingSettingsForGroupInHart()
                        )
                },

                 // rendering settings for the Record style
                {
                    MenuStyleT.Record, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroupInHart(),
                        GetChildContentRenderingSettingsForGroupInHart()
                        )
                },

                // rendering settings for the ItemArray style
                {
                    MenuStyleT.ItemArray, // menu style
                    new MenuRenderingSettings(
                        MenuStyleT.Group, // display style
                        MenuStyleT.Group, // toggle display style
                        GetChildMenuRenderingSettingsForGroupInHart(),
                        GetChildContentRenderingSettingsForGroupInHart()
                        )
                },
            };
        }

        // Creates _hartMenusRenderingSettingsInMenuDisplay dictionnary
        private static Dictionary<MenuStyleT, MenuRenderingSettings> CreateHartMenusRenderingSettingsInMenuDisplay()
        {
            // Both child-rule tables are built once and handed to all nine entries below. Every
            // style in menu display therefore shares one child-menu dictionary and one
            // child-content dictionary, and a rule changed through any entry changes for all of
            // them. The other two creators call a getter per entry, so each of their entries gets
            // its own dictionary.
            var childMenuRenderingSettingsInMenuDisplay = GetChildMenuRenderingSettingsInMenuDisplayForHart();
            // Shared by all nine entries below, like the child-menu table above.
            var childContentRenderingSettingsInMenuDisplay = GetChildContentRenderingSettingsInMenuDisplayForHart();

            // Every style maps to Group for both display and toggle display. In menu display, a
            // menu is laid out as a group whatever its declared style. EditDisplay has no entry
            // here or in the other two tables, so a menu whose own style is EditDisplay finds no
            // settings; EditDisplay appears only as a child style.
            return new Dictionary<MenuStyleT, MenuRenderingSettings>()
            {
                // render a menu as a menu
                {
                    MenuStyleT.Menu, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // render a menu as a dialog
                {
                    MenuStyleT.Dialog, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // render a menu as a window
                {
                    MenuStyleT.Window, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // render a menu as a Page
                {
                    MenuStyleT.Page, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // render a menu as a Group
                {
                    MenuStyleT.Group, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // render a menu as a Table
                {
                    MenuStyleT.Table, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // rendering settings for the Collection style
                {
                    MenuStyleT.Collection, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                 // rendering settings for the Record style
                {
                    MenuStyleT.Record,new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },

                // rendering settings for the ItemArray style
                {
                    MenuStyleT.ItemArray, new MenuRenderingSettings(MenuStyleT.Group, MenuStyleT.Group, childMenuRenderingSettingsInMenuDisplay, childContentRenderingSettingsInMenuDisplay)
                },
            };
        }

        // Returns the settings for rendering a Menu inside another Menu
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForMenuInHart()
        {
            // Matches the default Menu table except for a Table child, which uses
            // DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow instead of a plain
            // modeless link.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                                   // Nested menu -> allowed on the same window
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },              // Menu in dialog inside menu -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },           // Menu in window inside menu -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                                   // Page -> automatically rendered as group
                { MenuStyleT.Group, RenderingOption.Default },                                  // Group -> allowed on the same window
                { MenuStyleT.Table, RenderingOption.DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow },      // Table -> allowed if in window, else link to display
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside menu -> allowed on the same window
                { MenuStyleT.Record, RenderingOption.Default },                                 // Record as Group inside menu -> allowed on the same window
                { MenuStyleT.Collection, RenderingOption.Default },                             // Collection as Group inside menu -> allowed on the same window
                { MenuStyleT.ItemArray, RenderingOption.None }                                  // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Dialog
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForDialogInHart()
        {
            // Matches the default Dialog table except that a Table child maps to Default instead
            // of Allowed. The Hart Window, Page and Group tables carry the same change.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                                   // Menu inside dialog -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },              // Menu in dialog inside dialog -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },           // Menu in window inside dialog -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Allowed },                                   // Page inside dialog -> allowed
                { MenuStyleT.Group, RenderingOption.Allowed },                                  // Group inside dialog -> allowed
                { MenuStyleT.Table, RenderingOption.Default },                                  // Table inside dialog -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside dialog -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                                 // Record as Group inside dialog -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                             // Collection as Group inside dialog -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                               // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Window
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForWindowInHart()
        {
            // Matches the default Window table except that a Table child maps to Default.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                                   // Menu inside window -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },              // Menu in dialog inside window -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },           // Menu in window inside window -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Allowed },                                   // Page inside window -> allowed
                { MenuStyleT.Group, RenderingOption.Allowed },                                  // Group inside window -> allowed
                { MenuStyleT.Table, RenderingOption.Default },                                  // Table inside window -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside window -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                                 // Record as Group inside window -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                             // Collection as Group inside window -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                               // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Page
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForPageInHart()
        {
            // Matches the default Page table except that a Table child maps to Default.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                                    // Menu inside Page -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },               // Menu in dialog inside Page -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },            // Menu in window inside Page -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                                    // Page inside Page -> automatically rendered as group
                { MenuStyleT.Group, RenderingOption.Allowed },                                   // Group inside Page -> allowed
                { MenuStyleT.Table, RenderingOption.Default },                                  // Table inside Page -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                             // EditDisplay inside Page -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                                  // Record as Group inside Page -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                              // Collection as Group inside Page -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                                // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Group
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForGroupInHart()
        {
            // Matches the default Group table except that a Table child maps to Default. Hart
            // Collection, Record and ItemArray parents share this rule.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Allowed },                                   // Menu inside Group -> allowed
                { MenuStyleT.Dialog, RenderingOption.LinkToDisplayOnModalWindow },              // Menu in dialog inside Group -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.LinkToDisplayOnModelessWindow },           // Menu in window inside Group -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                                   // Page inside Group -> automaticallly rendered as group
                { MenuStyleT.Group, RenderingOption.Allowed },                                  // Group inside Group -> allowed
                { MenuStyleT.Table, RenderingOption.Default },                                  // Table inside Group -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside Group -> allowed
                { MenuStyleT.Record, RenderingOption.Allowed },                                 // Record as Group inside Group -> allowed
                { MenuStyleT.Collection, RenderingOption.Allowed },                             // Collection as Group inside Group -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                               // unmanaged
            };
        }

        // Returns the settings for rendering a Menu inside a Table
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsForTableInHart()
        {
            // Unlike the default Table parent, Dialog and Window children also map to Default
            // here, not to modal and modeless links. Only Table, EditDisplay and ItemArray
            // children are Allowed.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Default },                                   // Menu inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Dialog, RenderingOption.Default },                                 // Menu in dialog inside Table -> link to display on modal window
                { MenuStyleT.Window, RenderingOption.Default },                                 // Menu in window inside Table -> link to display on modeless window
                { MenuStyleT.Page, RenderingOption.Default },                                   // Page inside Table -> automatically rendered as group (same as rendering a page inside a menu?)
                { MenuStyleT.Group, RenderingOption.Default },                                  // Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Table, RenderingOption.Allowed },                                  // Table inside Table -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.Allowed },                            // EditDisplay inside Table -> allowed
                { MenuStyleT.Record, RenderingOption.Default },                                 // Record as Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.Collection, RenderingOption.Default },                             // Collection as Group inside Table -> by default, it may be displayed as a list of link to display on modal window
                { MenuStyleT.ItemArray, RenderingOption.Allowed }                               // unmanaged
            };
        }

        // Returns the settings for rendering content inside a Menu
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForMenuInHart()
        {
            // NOTE: We wouldn't normally allow a content to display as a group, but as HCF_SPEC-505 requires it, we allow it
            return new Dictionary<ContentType, RenderingOption>()
            {
                // HCF_SPEC-505 says:
                // 21.Variables outside of Groups, Tables, Graphs and Charts SHOULD be displayed by the host as if a Group is
                // around them unless they are around something like a Menu that contains a Collection or Record.
                // Note that they should never show up in an OnlineWindow, but if there was a configuration error, it
                // should still display.

                // Variable in menu is rendered inside a group or link to a window, according to the embedded application
                { ContentType.Variable, RenderingOption.None },                          // Menu contains variable -> not rendered directly
                { ContentType.Graph, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains graph -> render graph links on modal window
                { ContentType.Chart, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains chart -> render chart links on modal window
                { ContentType.Grid, RenderingOption.LinkToDisplayOnModalWindow },       // Menu contains grid -> render grid links on modal window
                { ContentType.Image, RenderingOption.LinkToDisplayOnModalWindow },      // Menu contains image -> render image links on modal window
                { ContentType.StaticText, RenderingOption.Allowed },                    // Menu contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Menu contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Menu contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.None },                         // Menu contains rowbreak -> not allowed
                { ContentType.Columnbreak, RenderingOption.None },                      // Menu contains columnbreak -> not allowed
            };
        }

        // Returns the settings for rendering content inside a Dialog
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForDialogInHart()
        {
            // NOTE: We wouldn't normally allow a content to display as a group, but as HCF_SPEC-505 requires it, we allow it
            return new Dictionary<ContentType, RenderingOption>()
            {
                // HCF_SPEC-505 says:
                // 21.Variables outside of Groups, Tables, Graphs and Charts SHOULD be displayed by the host as if a Group is
                // around them unless they are around something like a Menu that contains a Collection or Record.
                // Note that they should never show up in an OnlineWindow, but if there was a configuration error, it
                // should still display.

                { ContentType.Variable, RenderingOption.Allowed },                      // Dialog contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Dialog contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Dialog contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Dialog contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Dialog contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Dialog contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Dialog contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Dialog contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Dialog contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Dialog contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Window
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForWindowInHart()
        {
            // NOTE: We wouldn't normally allow a content to display as a group, but as HCF_SPEC-505 requires it, we allow it
            return new Dictionary<ContentType, RenderingOption>()
            {
                // HCF_SPEC-505 says:
                // 21.Variables outside of Groups, Tables, Graphs and Charts SHOULD be displayed by the host as if a Group is
                // around them unless they are around something like a Menu that contains a Collection or Record.
                // Note that they should never show up in an OnlineWindow, but if there was a configuration error, it
                // should still display.

                { ContentType.Variable, RenderingOption.Allowed },                      // Window contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Window contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Window contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Window contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Window contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Window contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Window contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Window contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Window contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Window contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Page
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForPageInHart()
        {
            // NOTE: We wouldn't normally allow a content to display as a group, but as HCF_SPEC-505 requires it, we allow it
            return new Dictionary<ContentType, RenderingOption>()
            {
                // HCF_SPEC-505 says:
                // 21.Variables outside of Groups, Tables, Graphs and Charts SHOULD be displayed by the host as if a Group is
                // around them unless they are around something like a Menu that contains a Collection or Record.
                // Note that they should never show up in an OnlineWindow, but if there was a configuration error, it
                // should still display.

                { ContentType.Variable, RenderingOption.Allowed },                      // Page contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Page contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Page contains Chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Page contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Page contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Page contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Page contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Page contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Page contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Page contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Group
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForGroupInHart()
        {
            // Identical to the default Group content table: all ten content types are Allowed.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // Group contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // Group contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // Group contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // Group contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // Group contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // Group contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Group contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Group contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // Group contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // Group contains columnbreak -> allowed
            };
        }

        // Returns the settings for rendering content inside a Table
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsForTableInHart()
        {
            // Identical entry for entry to the default Table content table.
            return new Dictionary<ContentType, RenderingOption>()
            {
                // NOTE: We wouldn't normally allow to content to display as a group, but as HCF_SPEC-505 requires it, we allow it
                { ContentType.Variable, RenderingOption.Allowed },                      // Table contains variable -> allowed
                { ContentType.Graph, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains graph -> render graph links on modal window
                { ContentType.Chart, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains chart -> render chart links on modal window
                { ContentType.Grid, RenderingOption.LinkToDisplayOnModalWindow },       // Table contains grid -> render grid links on modal window
                { ContentType.Image, RenderingOption.LinkToDisplayOnModalWindow },      // Table contains image -> render image links on modal window
                { ContentType.StaticText, RenderingOption.Allowed },                    // Table contains static text -> allowed
                { ContentType.Method, RenderingOption.Allowed },                        // Table contains method -> allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // Table contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.None },                         // Table contains rowbreak -> not allowed
                { ContentType.Columnbreak, RenderingOption.None },                      // Table contains columnbreak -> not allowed
            };
        }

        // Returns the settings for rendering a Menu displayed in Menu display of a HART device
        private static Dictionary<MenuStyleT, RenderingOption> GetChildMenuRenderingSettingsInMenuDisplayForHart()
        {
            // In menu display every child style maps to Default except EditDisplay, which is None.
            return new Dictionary<MenuStyleT, RenderingOption>()
            {
                { MenuStyleT.Menu, RenderingOption.Default },                                   // Menu inside menu display -> allowed
                { MenuStyleT.Dialog, RenderingOption.Default },                                 // Menu in dialog inside menu display -> allowed
                { MenuStyleT.Window, RenderingOption.Default },                                 // Menu in window inside menu display -> allowed
                { MenuStyleT.Page, RenderingOption.Default },                                   // Page inside menu display -> automatically rendered as group
                { MenuStyleT.Group, RenderingOption.Default },                                  // Group inside menu display -> allowed
                { MenuStyleT.Table, RenderingOption.Default },   // Table inside menu -> allowed
                { MenuStyleT.EditDisplay, RenderingOption.None },                               // EditDisplay inside menu display -> not allowed
                { MenuStyleT.Record, RenderingOption.Default },                                 // Record as Group inside menu display -> allowed
                { MenuStyleT.Collection, RenderingOption.Default },                             // Collection as Group inside menu display -> allowed
                { MenuStyleT.ItemArray, RenderingOption.Default }                               // unmanaged
            };
        }

        // Returns the settings for rendering contents displayed in Menu display of a HART device
        private static Dictionary<ContentType, RenderingOption> GetChildContentRenderingSettingsInMenuDisplayForHart()
        {
            // In menu display, Method is the only content type mapped to None; every other type is
            // Allowed.
            return new Dictionary<ContentType, RenderingOption>()
            {
                { ContentType.Variable, RenderingOption.Allowed },                      // menu display contains variable -> allowed
                { ContentType.Graph, RenderingOption.Allowed },                         // menu display contains graph -> allowed
                { ContentType.Chart, RenderingOption.Allowed },                         // menu display contains chart -> allowed
                { ContentType.Grid, RenderingOption.Allowed },                          // menu display contains grid -> allowed
                { ContentType.Image, RenderingOption.Allowed },                         // menu display contains image -> allowed
                { ContentType.StaticText, RenderingOption.Allowed },                    // menu display contains static text -> allowed
                { ContentType.Method, RenderingOption.None },                        // menu display contains method -> not allowed
                { ContentType.Plugin, RenderingOption.Allowed },                        // menu display contains plugin -> allowed
                { ContentType.Rowbreak, RenderingOption.Allowed },                      // menu display contains rowbreak -> allowed
                { ContentType.Columnbreak, RenderingOption.Allowed },                   // menu display contains columnbreak -> allowed
            };
        }
    }
}
