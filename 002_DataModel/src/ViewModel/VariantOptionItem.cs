/*
 * Immutable label, help text and value triple for one selectable option; only code in this
 * assembly can create one.
 */
namespace Fdi.Ui.ViewModel
{
	public sealed class VariantOptionItem
	{
		private readonly string _label;
		private readonly string _help;
		private readonly object _value;

		internal VariantOptionItem(string label, string help, object value)
		{
			_label = label;
			_help = help;
			_value = value;
		}

		public string Label
		{
			get { return _label; }
		}

		public string Help
		{
			get { return _help; }
		}

		public object Value
		{
			get { return _value; }
		}
	}
}
