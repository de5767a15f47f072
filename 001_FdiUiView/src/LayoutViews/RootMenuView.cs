/*
 * Tree view for a root menu that redraws its items each time the view model reports a layout
 * update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

// ReSharper disable once CheckNamespace

namespace Fdi.Ui.View.LayoutViews
{
    public class RootMenuView : TreeView
    {
		private readonly IRootMenuViewModel _viewModel;
		private System.Collections.Generic.IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;

        public RootMenuView(IRootMenuViewModel viewModel)
        {
            SetResourceReference(StyleProperty, typeof(TreeView));

            _viewModel = viewModel;
            _viewModel.LayoutUpdated += (sender, args) => ProcessLayoutUpdate();
            _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            DataContext = viewModel;
            SetBinding(VisibilityProperty, "Visibility");
            FontFamily = new FontFamily("Calibre");
            ProcessLayoutUpdate();
        }

		/// <summary>
		/// Updates are skipped while there is no layout. Otherwise the result replaces
		/// _renderedItems, which starts as an empty array, so the first update creates every item.
		/// </summary>
		private void ProcessLayoutUpdate()
		{
			if (_viewModel.CurrentLayout == null)
			{
				return;
			}
			var menuUpdateHandler = new RootMenuUpdateHandler(this, _viewModel, _renderedItems);
			_renderedItems = menuUpdateHandler.Execute();
		}
    }
}
