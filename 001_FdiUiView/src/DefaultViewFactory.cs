using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using Fdi.Ui.View.Charts;
using Fdi.Ui.View.ContentViews;
using Fdi.Ui.View.ContentViews.Grid;
using Fdi.Ui.View.LayoutViews;
using Fdi.Ui.View.LayoutViews.Table;
using Fdi.Ui.View.PendingAction;
using Fdi.Ui.ViewModel;
using System;

namespace Fdi.Ui.View
{
    /// <summary>
    /// Default view factory: loads icons and localized strings for the current culture and creates
    /// the WPF view for each view model type.
    /// </summary>
    public class DefaultViewFactory : ViewsFactory
    {
        /// <summary>
        /// Chosen by SetLocalizedResources and handed to chart and gauge views; it stays null until
        /// that method has run.
        /// </summary>
        private ResourceManager _ResourceManager;

        /// <summary>
        /// Fills the shared resource table with icons and strings for currentCulture. Call it
        /// before creating charts, because they take the resource manager picked here.
        /// </summary>
        public override void SetLocalizedResources(LocalizedResources localizedResources, CultureInfo currentCulture)
        {
            // These pack URIs name the view assembly exactly, suffix included; if the built
            // assembly name differs, the icons cannot be loaded. New BitmapImage objects replace
            // the previous ones on every call.
            localizedResources[ResourceKey.ModifiedIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Modified.png"));
            localizedResources[ResourceKey.WarningIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Warning.png"));
            localizedResources[ResourceKey.ErrorIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Error.png"));
            localizedResources[ResourceKey.InformationIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Information.png"));
            localizedResources[ResourceKey.MethodIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Method.png"));
            localizedResources[ResourceKey.PluginIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Plugin.png"));
            localizedResources[ResourceKey.PendingActionHelpIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/PendingActionHelp.png"));
            localizedResources[ResourceKey.DependenciesIcon] = new BitmapImage(new Uri("pack://application:,,,/Fdi.Ui.View2.1.8;component/Resources/Dependencies.png"));

            // Picked anew on each call, so after a culture switch, charts created afterwards
            // receive the manager for the new culture.
            _ResourceManager = GetResourceManger(currentCulture);

            // Each ResourceKey entry is filled from the resource string of the same name. A name
            // missing from the selected language set yields null, and that null is stored as is.
            localizedResources[ResourceKey.RES_OK] = _ResourceManager.GetString("RES_OK", currentCulture);
            localizedResources[ResourceKey.RES_APPLY] = _ResourceManager.GetString("RES_APPLY", currentCulture);
            localizedResources[ResourceKey.RES_CANCEL] = _ResourceManager.GetString("RES_CANCEL", currentCulture);
            localizedResources[ResourceKey.RES_HELP] = _ResourceManager.GetString("RES_HELP", currentCulture);
            localizedResources[ResourceKey.RES_ABORT] = _ResourceManager.GetString("RES_ABORT", currentCulture);
            localizedResources[ResourceKey.RES_NEXT] = _ResourceManager.GetString("RES_NEXT", currentCulture);

            // A new string must be added to every per-language resource set; otherwise that
            // language's entry is null.
            localizedResources[ResourceKey.RES_TABLE_HEADER_LABEL] = _ResourceManager.GetString("RES_TABLE_HEADER_LABEL", currentCulture);
            localizedResources[ResourceKey.RES_TABLE_HEADER_VALUE] = _ResourceManager.GetString("RES_TABLE_HEADER_VALUE", currentCulture);
            localizedResources[ResourceKey.RES_TABLE_HEADER_UNITS] = _ResourceManager.GetString("RES_TABLE_HEADER_UNITS", currentCulture);
            localizedResources[ResourceKey.RES_TABLE_HEADER_STATUS] = _ResourceManager.GetString("RES_TABLE_HEADER_STATUS", currentCulture);
            localizedResources[ResourceKey.RES_BITENUMERATION_ON] = _ResourceManager.GetString("RES_BITENUMERATION_ON", currentCulture);
            localizedResources[ResourceKey.RES_BITENUMERATION_OFF] = _ResourceManager.GetString("RES_BITENUMERATION_OFF", currentCulture);
            localizedResources[ResourceKey.RES_VALID_RANGES] = _ResourceManager.GetString("RES_VALID_RANGES", currentCulture);
            localizedResources[ResourceKey.RES_EDITFORMAT] = _ResourceManager.GetString("RES_EDITFORMAT", currentCulture);
            localizedResources[ResourceKey.RES_UNKOWN_ENUMERATION_HELP] = _ResourceManager.GetString("RES_UNKOWN_ENUMERATION_HELP", currentCulture);
            localizedResources[ResourceKey.RES_INVALID_CHARACTER] = _ResourceManager.GetString("RES_INVALID_CHARACTER", currentCulture);
            localizedResources[ResourceKey.RES_MAXIMUM_LENGTH] = _ResourceManager.GetString("RES_MAXIMUM_LENGTH", currentCulture);


            localizedResources[ResourceKey.RES_ERROR] = _ResourceManager.GetString("RES_ERROR", currentCulture);
            localizedResources[ResourceKey.RES_WARNING] = _ResourceManager.GetString("RES_WARNING", currentCulture);

            // Online status code texts, grouped by severity: good, bad, then uncertain. Each key
            // is RES_FDISTATUSCODE_ followed by the code name.
            localizedResources[ResourceKey.RES_FDISTATUSCODE_GOOD] = _ResourceManager.GetString("RES_FDISTATUSCODE_GOOD", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_GOOD_LOCALOVERRIDE] = _ResourceManager.GetString("RES_FDISTATUSCODE_GOOD_LOCALOVERRIDE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_GOOD_EDITED] = _ResourceManager.GetString("RES_FDISTATUSCODE_GOOD_EDITED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_GOOD_POSTACTIONFAILED] = _ResourceManager.GetString("RES_FDISTATUSCODE_GOOD_POSTACTIONFAILED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_GOOD_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDISTATUSCODE_GOOD_DEPENDENTVALUECHANGED", currentCulture);

            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_ALREADYLOCKED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_ALREADYLOCKED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_ATTRIBUTEINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_ATTRIBUTEINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_CONFIGURATIONERROR] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_CONFIGURATIONERROR", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_DEVICEFAILURE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_DEVICEFAILURE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_INDEXRANGEINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_INDEXRANGEINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_INVALIDSTATE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_INVALIDSTATE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_MAXAGEINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_MAXAGEINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NODEINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NODEINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NOTCONNECTED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NOTCONNECTED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NOTHINGTODO] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NOTHINGTODO", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NOTREADABLE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NOTREADABLE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NOTSUPPORTED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NOTSUPPORTED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_REQUESTCANCELLED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_REQUESTCANCELLED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_NOTWRITABLE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_NOTWRITABLE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_OUTOFRANGE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_OUTOFRANGE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_OUTOFSERVICE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_OUTOFSERVICE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_SENSORFAILURE] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_SENSORFAILURE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_SUBSCRIPTIONIDINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_SUBSCRIPTIONIDINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_TIMEOUT] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_TIMEOUT", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_TOOMANYOPERATIONS] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_TOOMANYOPERATIONS", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_TOOMANYSUBSCRIPTIONS] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_TOOMANYSUBSCRIPTIONS", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_TYPEMISMATCH] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_TYPEMISMATCH", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_UIPHANDLEINVALID] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_UIPHANDLEINVALID", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_UNEXPECTEDERROR] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_UNEXPECTEDERROR", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_USERACCESSDENIED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_USERACCESSDENIED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_WAITINGFORINITIALDATA] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_WAITINGFORINITIALDATA", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_DOMINANTVALUECHANGED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_DOMINANTVALUECHANGED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_BAD_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDISTATUSCODE_BAD_DEPENDENTVALUECHANGED", currentCulture);

            // The DOMINANTVALUECHANGED and DEPENDENTVALUECHANGED suffixes recur under good, bad
            // and uncertain, and each combination needs its own string.
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_NOCOMMUNICATIONLASTVALUE] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_NOCOMMUNICATIONLASTVALUE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_LASTUSABLEVALUE] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_LASTUSABLEVALUE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_SUBSTITUTEVALUE] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_SUBSTITUTEVALUE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_INITIALVALUE] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_INITIALVALUE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_SENSORNOTACCURATE] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_SENSORNOTACCURATE", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_ENGINEERINGUNITSEXCEEDED] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_ENGINEERINGUNITSEXCEEDED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_SUBNORMAL] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_SUBNORMAL", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_DOMINANTVALUECHANGED] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_DOMINANTVALUECHANGED", currentCulture);
            localizedResources[ResourceKey.RES_FDISTATUSCODE_UNCERTAIN_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDISTATUSCODE_UNCERTAIN_DEPENDENTVALUECHANGED", currentCulture);

            // Offline texts exist only for these few codes, under the RES_FDI_OFFLINE_STATUSCODE_
            // prefix.
            localizedResources[ResourceKey.RES_FDI_OFFLINE_STATUSCODE_GOOD_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDI_OFFLINE_STATUSCODE_GOOD_DEPENDENTVALUECHANGED", currentCulture);
            localizedResources[ResourceKey.RES_FDI_OFFLINE_STATUSCODE_GOOD_EDITED] = _ResourceManager.GetString("RES_FDI_OFFLINE_STATUSCODE_GOOD_EDITED", currentCulture);


            localizedResources[ResourceKey.RES_FDI_OFFLINE_STATUSCODE_BAD_DOMINANTVALUECHANGED] = _ResourceManager.GetString("RES_FDI_OFFLINE_STATUSCODE_BAD_DOMINANTVALUECHANGED", currentCulture);
            localizedResources[ResourceKey.RES_FDI_OFFLINE_STATUSCODE_BAD_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDI_OFFLINE_STATUSCODE_BAD_DEPENDENTVALUECHANGED", currentCulture);

            localizedResources[ResourceKey.RES_FDI_OFFLINE_STATUSCODE_UNCERTAIN_DEPENDENTVALUECHANGED] = _ResourceManager.GetString("RES_FDI_OFFLINE_STATUSCODE_UNCERTAIN_DEPENDENTVALUECHANGED", currentCulture);

            localizedResources[ResourceKey.RES_ZOOM_IN_TEXT] = _ResourceManager.GetString("RES_ZOOM_IN_TEXT", currentCulture);
            localizedResources[ResourceKey.RES_ZOOM_OUT_TEXT] = _ResourceManager.GetString("RES_ZOOM_OUT_TEXT", currentCulture);
            localizedResources[ResourceKey.RES_ZOOM_RESET] = _ResourceManager.GetString("RES_ZOOM_RESET", currentCulture);
            localizedResources[ResourceKey.RES_TIME] = _ResourceManager.GetString("RES_TIME", currentCulture);
            localizedResources[ResourceKey.RES_X] = _ResourceManager.GetString("RES_X", currentCulture);
            localizedResources[ResourceKey.RES_Y] = _ResourceManager.GetString("RES_Y", currentCulture);
            localizedResources[ResourceKey.RES_KEYPOINT_X] = _ResourceManager.GetString("RES_KEYPOINT_X", currentCulture);
            localizedResources[ResourceKey.RES_KEYPOINT_Y] = _ResourceManager.GetString("RES_KEYPOINT_Y", currentCulture);
            localizedResources[ResourceKey.RES_KEYPOINTS_TEXT] = _ResourceManager.GetString("RES_KEYPOINTS_TEXT", currentCulture);
            localizedResources[ResourceKey.RES_SELECT_WAVEFORM] = _ResourceManager.GetString("RES_SELECT_WAVEFORM", currentCulture);
            localizedResources[ResourceKey.RES_EDIT_GRAPH_TEXT] = _ResourceManager.GetString("RES_EDIT_GRAPH_TEXT", currentCulture);
        }

        /// <summary>
        ///     Factory method to create the root menu view. See <see cref="RootMenuView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Root menu view that will be show by the main application.</returns>
        public override FrameworkElement CreateRootMenuView(IRootMenuViewModel viewModel)
        {
            return new RootMenuView(viewModel);
        }

        /// <summary>
        /// Maps a culture to its per-language resource set. Matching is on the full culture name,
        /// so fr-CA or de-AT fall back to English rather than French or German.
        /// </summary>
        private ResourceManager GetResourceManger(CultureInfo culture)
        {
            // culture must not be null; its Name is read without a check.
            switch (culture.Name)
            {
                // Base names must match embedded resources in this assembly. If one is missing,
                // GetString throws MissingManifestResourceException when the first string is read,
                // not when the manager is created.
                case "en-US":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-EN", typeof(DefaultViewFactory).Assembly);
                case "ru-RU":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-RU", typeof(DefaultViewFactory).Assembly);
                case "zh-CN":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-ZH", typeof(DefaultViewFactory).Assembly);
                case "fr-FR":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-FR", typeof(DefaultViewFactory).Assembly);
                case "de-DE":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-DE", typeof(DefaultViewFactory).Assembly);
                case "ja-JP":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-JA", typeof(DefaultViewFactory).Assembly);
                case "es-ES":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-ES", typeof(DefaultViewFactory).Assembly);
                case "it-IT":
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-IT", typeof(DefaultViewFactory).Assembly);
                // Every culture not listed above gets the English set.
                default:
                    return new ResourceManager("Fdi.Ui.View.Resources.Resources-EN", typeof(DefaultViewFactory).Assembly);
            }
        }

        /// <summary>
        ///     Factory method to create the root menu item view. See <see cref="RootMenuItemView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Root menu item view.</returns>
        public override FrameworkElement CreateRootMenuItemView(IMenuItemViewModel viewModel)
        {
            return new RootMenuItemView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid layout view. See <see cref="UidLayoutView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid layout view.</returns>
        public override FrameworkElement CreateUidLayoutView(IMenuLayoutViewModel viewModel)
        {
            return new UidLayoutView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the in layout menu view. See <see cref="InLayoutMenuView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>In layout menu view.</returns>
        public override FrameworkElement CreateInLayoutMenuView(IInLayoutMenuViewModel viewModel)
        {
            return new InLayoutMenuView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the in layout menu item view. See <see cref="InLayoutMenuItemView" /> for more
        ///     information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>In layout menu item view.</returns>
        public override FrameworkElement CreateInLayoutMenuItemView(IMenuItemViewModel viewModel)
        {
            return new InLayoutMenuItemView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid plugin view. See <see cref="PluginView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid plugin view.</returns>
        public override FrameworkElement CreateUidPluginView(IPluginViewModel viewModel)
        {
            return new PluginView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid image view. See <see cref="ImageView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid image view.</returns>
        public override FrameworkElement CreateUidImageView(IImageViewModel viewModel)
        {
            return new ImageView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid text view. See <see cref="TextView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid text view.</returns>
        public override FrameworkElement CreateUidTextView(ITextViewModel viewModel)
        {
            return new TextView(viewModel);
        }

        /// <summary>
        /// Unlike the other factory methods, the tab view is built from layout settings, not a view
        /// model, and is returned as ITabView.
        /// </summary>
        public override ITabView CreateUidTabView(UidLayoutSettings layoutSettings)
        {
            return new TabView(layoutSettings);
        }

        /// <summary>
        ///     Factory method to create the uid page view. See <see cref="PageView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid page view.</returns>
        public override FrameworkElement CreateUidPageView(IPageViewModel viewModel)
        {
            return new PageView(viewModel);
        }


        /// <summary>
        /// Groups take the same menu layout view model type as CreateUidLayoutView.
        /// </summary>
        public override FrameworkElement CreateUidGroupView(IMenuLayoutViewModel viewModel)
        {
            return new GroupView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid chart view.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid chart view.</returns>
        public override FrameworkElement CreateUidChartView(IChartViewModel viewModel)
        {
            // viewModel must not be null; its Type alone picks the chart control.
            switch (viewModel.Type)
            {
                // All these chart types share AxisLineChart, which receives the resource manager
                // as it stands when the chart is created.
                case DataModel.ChartTypeT.HorizontalBar:
                case DataModel.ChartTypeT.Scope:
                case DataModel.ChartTypeT.Strip:
                case DataModel.ChartTypeT.Sweep:
                case DataModel.ChartTypeT.HistoryChart:
                case DataModel.ChartTypeT.OverLay:
                    return new AxisLineChart(viewModel, _ResourceManager);

                // Gauges also get the resource manager. If SetLocalizedResources has not run yet,
                // line charts and gauges both receive null.
                case DataModel.ChartTypeT.Gauge:
                    return new GaugeControlView(viewModel, _ResourceManager);

                case DataModel.ChartTypeT.VerticalBar:
                    // The vertical bar chart is created without a resource manager.
                    return new BarChart(viewModel);

                // Any other chart type yields null instead of a view, so callers must check the
                // result.
                default:
                    return null;
            }
        }

        public override FrameworkElement CreateUidGraphView(IGraphViewModel viewModel)
        {
            return new GraphView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid parameter view. See <see cref="ParameterView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid parameter view.</returns>
        public override FrameworkElement CreateUidParameterView(IParameterViewModelBase viewModel)
        {
            return new ParameterView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid table view. See <see cref="TableView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid table view.</returns>
        public override FrameworkElement CreateUidTableView(ITableViewModel viewModel)
        {
            return new TableView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid table item view. See <see cref="TableItemView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid table item view.</returns>
        public override FrameworkElement CreateUidTableItemView(IViewModelBase viewModel)
        {
            return new TableItemView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid grid view. See <see cref="GridView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid grid view.</returns>
        public override FrameworkElement CreateUidGridView(IGridViewModel viewModel)
        {
            return new GridView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid action view. See <see cref="ActionButtonView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid action view.</returns>
        public override FrameworkElement CreateUidActionView(IActionViewModel viewModel)
        {
            return new ActionButtonView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid window button view. See <see cref="WindowButtonView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid window button view.</returns>
        public override FrameworkElement CreateUidWindowButtonView(IWindowButtonViewModel viewModel)
        {
            return new WindowButtonView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the uid action area view. See <see cref="UipActionAreaView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Uid action area view.</returns>
        public override FrameworkElement CreateUidActionAreaView(IUipActionAreaViewModel viewModel)
        {
            return new UipActionAreaView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the Pending Action view. See <see cref="PendingActionView" /> for more information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>Pending Action view.</returns>
        public override FrameworkElement CreatePendingActionView(IPendingActionViewModel viewModel)
        {
            return new PendingActionView(viewModel);
        }

        /// <summary>
        ///     Factory method to create the SingleLayoutItem view. See <see cref="SingleLayoutItemWindowView" /> for more
        ///     information.
        /// </summary>
        /// <param name="viewModel">View model to bind to.</param>
        /// <returns>SingleLayoutItem window view.</returns>
        public override FrameworkElement CreateSingleLayoutItemWindowView(ISingleLayoutItemWindowViewModel viewModel)
        {
            return new SingleLayoutItemWindowView(viewModel);
        }
    }
}
