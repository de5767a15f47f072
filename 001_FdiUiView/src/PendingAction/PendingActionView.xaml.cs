/*
 * Hosts the prompt for a pending action, with the view model as DataContext. The element language
 * comes from the view model's CurrentCulture. The content template of ActionRequestContent is
 * chosen from the runtime type of CurrentActionRequest. It is set once during construction and
 * chosen again whenever the view model raises PropertyChanged for CurrentActionRequest, so one
 * view can show a run of requests of different kinds.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.PendingAction;

#endregion

namespace Fdi.Ui.View.PendingAction
{
    /// <summary>
    /// Interaction logic for PendingActionView.xaml
    /// </summary>
    public partial class PendingActionView : UserControl
    {
        #region Fields

        /// <summary>
        /// Border thickness for the content area; it defaults to 0.5 on every side.
        /// </summary>
        public static readonly DependencyProperty ContentBorderThicknessProperty =
            DependencyProperty.Register("ContentBorderThickness", typeof(Thickness), typeof(PendingActionView),
                                        new UIPropertyMetadata(new Thickness(0.5)));
        private readonly IPendingActionViewModel _viewModel;

        private const double WidthOfWindowFrame = 20;
        private const double WidthOfVerticalScrollbar = 20;

        #endregion

        #region Instance Properties

        public Thickness ContentBorderThickness
        {
            get { return (Thickness) GetValue(ContentBorderThicknessProperty); }
            set { SetValue(ContentBorderThicknessProperty, value); }
        }
        #endregion

        #region Constructors

        public PendingActionView(IPendingActionViewModel viewModel)
        {
            // The null check comes first because the constructor reads CurrentCulture and
            // subscribes to PropertyChanged on the view model.
            if(viewModel == null)
            {
                throw new System.ArgumentNullException("viewModel");
            }
            _viewModel = viewModel;

            // Turns the culture name (for example "de-DE") into an XmlLanguage.
            // FrameworkElement.Language is inherited by child elements, and WPF bindings use it to
            // format and parse numbers and dates.
            var cultureMappedXmlLanguage = XmlLanguage.GetLanguage(viewModel.CurrentCulture.Name);
            SetValue(LanguageProperty, cultureMappedXmlLanguage);

            InitializeComponent();

            DataContext = viewModel;
            // Picks the template for the request present now; the handler below repeats this for
            // later requests and ignores every other property name.
            ActionRequestContent.ContentTemplate = SelectContentTemplate();
            viewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "CurrentActionRequest")
                {
                    ActionRequestContent.ContentTemplate = SelectContentTemplate();
                }
            };
        }
        #endregion

        #region Instance Methods

         /// <summary>
         /// Tests run in order with `is`, which is false for null and also matches derived types. A
         /// null request therefore falls through to DefaulTemplate, and a type deriving from two
         /// listed types takes the earlier branch. Acknowledge, info, abort and error requests
         /// share one prompt template, and numeric and date-time input share another.
         /// </summary>
         private DataTemplate SelectContentTemplate()
        {
            ActionRequestViewModel actionRequestViewModel = _viewModel.CurrentActionRequest;
            if (actionRequestViewModel is AcknowledgeRequestViewModel ||
                actionRequestViewModel is InfoRequestViewModel ||
                actionRequestViewModel is AbortRequestViewModel ||
                actionRequestViewModel is ErrorRequestViewModel)
            {
                return FindResource("SimpleRequestWithPromptTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is DelayRequestViewModel)
            {
                return FindResource("DelayRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is SelectionRequestViewModel)
            {
                return FindResource("SelectionRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is NumericInputRequestViewModel)
            {
                return FindResource("NumericAndDateTimeInputRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is StringInputRequestViewModel)
            {
                return FindResource("StringInputRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is EnumInputRequestViewModel)
            {
                return FindResource("EnumerationInputRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is BitEnumInputRequestViewModel)
            {
                return FindResource("BitEnumerationInputRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is DateTimeInputRequestViewModel)
            {
                return FindResource("NumericAndDateTimeInputRequestTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is MenuDisplayRequestViewModel)
            {
                return FindResource("MenuDisplayTemplate") as DataTemplate;
            }
            if (actionRequestViewModel is ParameterInputRequestViewModel)
            {
                return FindResource("ParameterInputRequestTemplate") as DataTemplate;
            }
            // Reached for a null request and for any request type not tested above.
            return FindResource("DefaulTemplate") as DataTemplate;
        }
        #endregion
    }
}
