/*
 * Delegates for a boolean action and for deriving an edit context from its parent.
 */
namespace Fdi.Ui
{
    public delegate void ActionButtonDelegate(bool value);

    public delegate IEditContext EditContextProvider(IEditContext parentEditContext, bool targetIsDialog);
}
