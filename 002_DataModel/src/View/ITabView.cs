using System.Windows;

namespace Fdi.Ui.View
{
    /// <summary>
    /// A view that shows pages as tabs.
    /// </summary>
    public interface ITabView
    {
        /// <summary>
        /// Contains takes any object, while Insert and Remove take only a UIElement.
        /// </summary>
        bool Contains(object containItem);

        int Count { get; }

        void Insert(int index, UIElement element);

        void Remove(UIElement element);
    }
}
