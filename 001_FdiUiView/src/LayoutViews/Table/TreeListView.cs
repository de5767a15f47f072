/*
 * Tree view with its own default style key that wraps its items in TableItemView containers,
 * taking items that already are TableItemViews as they are, and exposes a GridViewColumnCollection
 * created on the first read of Columns and reused afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fdi.Ui.View.LayoutViews.Table
{
    public class TreeListView : TreeView
    {
        #region Constructors
        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView),
                new FrameworkPropertyMetadata(typeof(TreeListView)));
        }
        #endregion
        #region Methods

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TableItemView();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TableItemView);
        }
        #endregion

        #region Properties

        private GridViewColumnCollection _columns;

        public GridViewColumnCollection Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new GridViewColumnCollection();
                }
                return _columns;
            }
        }
        #endregion
    }
}
