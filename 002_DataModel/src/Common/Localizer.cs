/*
 * Looks up display text for a resource key in the view model's resource table, falling back to the
 * key's name when the view model, the table or the entry is missing.
 */
namespace Fdi.Ui.Common
{
	using Fdi.Ui.ViewModel;

    public static class Localizer
    {
        public static string GetLocalizedString(IViewModelBase viewModel, View.ResourceKey resourceKey)
        {
            if (viewModel == null || viewModel.LocalizedResources == null)
            {
                return resourceKey.ToString();
            }
            else if (!viewModel.LocalizedResources.ContainsKey(resourceKey))
            {
                return resourceKey.ToString();
            }

            // The "as" cast yields null for an entry that is not a string, so that case also falls
            // back to the key's name.
            string value = viewModel.LocalizedResources[resourceKey] as string;
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return resourceKey.ToString();
        }
    }
}
