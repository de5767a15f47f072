using System.Collections.Generic;

namespace Fdi.Ui
{
    /// <summary>
    /// Represents the rendering settings for the root menu.
    /// </summary>
    public class MenuRenderingSettings
    {
        /// <summary>
        /// Internal, so only code in this assembly builds these settings. The two dictionaries are
        /// kept by reference, not copied, so later changes the caller makes to them show through
        /// the properties below.
        /// </summary>
        internal MenuRenderingSettings(
            DataModel.MenuStyleT defaultStyleOfChildMenu,
            DataModel.MenuStyleT defaultStyleOfEmptyChildMenu,
            Dictionary<DataModel.MenuStyleT, RenderingOption> childMenuRenderingOptions,
            Dictionary<ContentType, RenderingOption> childContentRenderingOptions)
        {
            // No argument is checked here; whatever the caller passes, including null, is what the
            // properties return.
            DefaultStyleOfChildMenu = defaultStyleOfChildMenu;
            DefaultStyleOfEmptyChildMenu = defaultStyleOfEmptyChildMenu;
            ChildMenuRenderingOptions = childMenuRenderingOptions;
            ChildContentRenderingOptions = childContentRenderingOptions;
        }

        /// <summary>
        /// The default style of the child menu when none is specified for a particular
        /// communication session.
        /// </summary>
        public Fdi.Ui.DataModel.MenuStyleT DefaultStyleOfChildMenu { get; private set; }

        /// <summary>
        /// The default style of the empty child menu when none is specificed for a particular
        /// communication session.
        /// </summary>
        public Fdi.Ui.DataModel.MenuStyleT DefaultStyleOfEmptyChildMenu { get; private set; }

        /// <summary>
        /// The rendering options to be applied when attempting to render child menus, indexed by
        /// the <see cref="DataModel.MenuStyleT"/> of the menu.
        /// </summary>
        public Dictionary<DataModel.MenuStyleT, RenderingOption> ChildMenuRenderingOptions { get; private set; }

        /// <summary>
        /// The rendering options to be applied when attempting to render content as menu item view,
        /// indexed by the content type.
        /// </summary>
        public Dictionary<ContentType, RenderingOption> ChildContentRenderingOptions { get; private set; }
    }
}
