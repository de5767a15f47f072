/*
 * File dialog returning a nullable result, the chosen file and filter index.
 */
namespace Fdi.Ui
{
	public interface IFileDialog
	{
		bool? ShowDialog();
		string FullyQualifiedFileName { get; }
		int SelectedFilterIndex { get; }
	}
}
