/*
 * Lays out a right-aligned action bar as a one-row Grid, with application-specific buttons in
 * column 0 and standard actions in column 1. Buttons are built from the view model's current
 * action sets, and each panel is rebuilt whole when the view model raises the matching set-changed
 * event. Each button binds its Command by name to a command on the view model, which is the
 * DataContext, and passes its action item as CommandParameter. When the standard actions include
 * both Apply and Cancel, an extra OK button is added in front of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Dtm.Ui;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    class UipActionAreaView : System.Windows.Controls.Grid
    {
        /// <summary>
        /// Kept so the button captions (OK, Apply, Cancel, Help) can be read whenever standard
        /// buttons are built, including after a set-changed event.
        /// </summary>
        private readonly IUipActionAreaViewModel _viewModel;
        /// <summary>
        /// Each panel field holds the panel currently in the grid, so a set-changed event can
        /// remove it before adding its replacement; the field stays null until a panel is first
        /// created.
        /// </summary>
        private StackPanel _standardActionsStackPanel;
        private StackPanel _applicationSpecificActionsStackPanel;

        public UipActionAreaView(IUipActionAreaViewModel viewModel)
        {
            var language = System.Windows.Markup.XmlLanguage.GetLanguage(viewModel.CurrentCulture.Name);
            // Language is inherited by the child buttons, so they format for the same culture.
            this.SetValue(LanguageProperty, language);   // Ability to apply the ActionArea buttons to respect the current culture
            _viewModel = viewModel;
            DataContext = viewModel;

            // One auto row and two auto columns; the application-specific panel stays in the
            // default column 0 and the standard panel is placed in column 1.
            RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            AddActionsArea(viewModel.StandardActions, viewModel.ApplicationSpecificActions);

            viewModel.StandardActionItemSetChanged += StandardActionItemsChanged;
            viewModel.AppSpecificActionItemSetChanged += ApplicationSpecificActionItemsChanged;

            HorizontalAlignment = HorizontalAlignment.Right;
        }

        private void AddActionsArea(IStandardActions standardActions, IApplicationSpecificActions customActions)
        {
            // A null or empty set adds no panel, and the field stays null until a set-changed
            // event supplies one.
            if (standardActions?.ActionItemSet is not null && standardActions.ActionItemSet.Count > 0)
            {
                _standardActionsStackPanel = CreateStandardActionView(standardActions.ActionItemSet);
                System.Windows.Controls.Grid.SetColumn(_standardActionsStackPanel, 1);
                Children.Add(_standardActionsStackPanel);
            }

            if (customActions?.ApplicationSpecificActionItemSet is not null && customActions.ApplicationSpecificActionItemSet.Count > 0)
            {
                _applicationSpecificActionsStackPanel = CreateApplicationSpecificActionView(customActions.ApplicationSpecificActionItemSet);
                Children.Add(_applicationSpecificActionsStackPanel);
            }
        }

        private void ApplicationSpecificActionItemsChanged(uDTMList<ApplicationSpecificActionItem> newActionItemSet)
        {
            // The old panel is removed first so the grid holds only one application-specific
            // panel.
            if (_applicationSpecificActionsStackPanel is not null)
                Children.Remove(_applicationSpecificActionsStackPanel);

            _applicationSpecificActionsStackPanel = CreateApplicationSpecificActionView(newActionItemSet);
            Children.Add(_applicationSpecificActionsStackPanel);
        }

        private void StandardActionItemsChanged(uDTMList<StandardActionItem> newActionItemSet)
        {
            if(_standardActionsStackPanel is not null)
                Children.Remove(_standardActionsStackPanel);

            // A null set only removes the old panel; an empty list still adds an empty panel.
            if (newActionItemSet is not null)
            {
                _standardActionsStackPanel = CreateStandardActionView(newActionItemSet);
                System.Windows.Controls.Grid.SetColumn(_standardActionsStackPanel, 1);
                Children.Add(_standardActionsStackPanel);
            }
        }

        /// <summary>
        /// Static because it needs nothing from the instance; each button shows the item's Label,
        /// uses its Descriptor as the tooltip and is tagged with its ActionId.
        /// </summary>
        private static StackPanel CreateApplicationSpecificActionView(IEnumerable<ApplicationSpecificActionItem> actionItems)
        {
            var applicationSpecificActionsStackPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal
            };

            foreach (ApplicationSpecificActionItem actionItem in actionItems)
            {
                var actionButton =new Button
                {
                    Content = actionItem.Label,
                    ToolTip = actionItem.Descriptor,
                    IsEnabled = actionItem.Enabled,
                    Tag = actionItem.ActionId,
                    CommandParameter = actionItem,
                };
                // The Command binding is by path against the inherited DataContext, so it resolves
                // to AppSpecificActionClickCommand once the button is in the tree; each click
                // passes the item itself as CommandParameter.
                actionButton.SetBinding(ButtonBase.CommandProperty, nameof(IUipActionAreaViewModel.AppSpecificActionClickCommand));
                actionButton.MinHeight = 28;
                actionButton.MinWidth = 90;
                actionButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                actionButton.VerticalContentAlignment = VerticalAlignment.Center;
                actionButton.Margin = new Thickness(4, 2, 4, 2);
                
                applicationSpecificActionsStackPanel.Children.Add(actionButton);
            }

            return applicationSpecificActionsStackPanel;
        }

        /// <summary>
        /// Builds the standard buttons in list order, with an OK button first when the list holds
        /// both an APPLY and a CANCEL item.
        /// </summary>
        private StackPanel CreateStandardActionView(IList<StandardActionItem> actionItems)
        {
            var standardActionsStackPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal
            };

            // OK needs both APPLY and CANCEL, and so at least two items: [APPLY, CANCEL, HELP]
            // gives OK, Apply, Cancel, Help, while [APPLY, HELP] gives no OK.
            if (actionItems.Count >= 2)
            {
                if (actionItems.FirstOrDefault(x => x.ActionId == StandardActionId.APPLY) !=null)
                { 
                    // Provide an Ok option if an apply is available
                    if (actionItems.FirstOrDefault(x => x.ActionId == StandardActionId.CANCEL) != null)
                    { 
                        //Provide an OK option if a CANCEL button is also visible
                        var okButton = new Button
                        {
                            Content = _viewModel.OkButtonContent,
                            MinHeight = 26,
                            MinWidth = 90,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(4, 2, 4, 2),
                            IsEnabled = actionItems.First(x => x.ActionId == StandardActionId.APPLY).Enabled && actionItems.First(x => x.ActionId == StandardActionId.CANCEL).Enabled
                        };
                        // OK is enabled only when both APPLY and CANCEL are enabled, and it runs
                        // StandardActionOkClickCommand with no CommandParameter.
                        okButton.SetBinding(ButtonBase.CommandProperty, nameof(IUipActionAreaViewModel.StandardActionOkClickCommand));
                        standardActionsStackPanel.Children.Add(okButton);
                    }
                }
            }

            if (actionItems.Count > 0)
            {
                foreach (StandardActionItem actionItem in actionItems)
                {
                    // Captions come from the view model by ActionId: APPLY and CANCEL get their
                    // own, and every other id gets the Help caption.
                    var actionButton = new Button
                    {
                        Content = actionItem.ActionId switch
                        {
                            StandardActionId.APPLY => _viewModel.ApplyButtonContent,
                            StandardActionId.CANCEL => _viewModel.CancelButtonContent,
                            _ => _viewModel.HelpButtonContent
                        },
                        IsEnabled = actionItem.Enabled,
                        Tag = actionItem.ActionId,
                    };
                    actionButton.SetBinding(ButtonBase.CommandProperty, nameof(IUipActionAreaViewModel.StandardActionClickCommand));
                    // Tag carries the ActionId and CommandParameter carries the item, so
                    // StandardActionClickCommand receives the item of the clicked standard action.
                    actionButton.CommandParameter = actionItem;
                    // Default constraints
                    actionButton.MinHeight = 26;
                    actionButton.MinWidth = 90;
                    actionButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                    actionButton.VerticalContentAlignment = VerticalAlignment.Center;
                    actionButton.Margin = new Thickness(4, 2, 4, 2);

                    standardActionsStackPanel.Children.Add(actionButton);
                }
            }

            return standardActionsStackPanel;
        }
    }
}
