namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// How an action came to run: started by the user, as a method, or implicitly (pre/post edit, init, exit).
    /// </summary>
    public enum ActionType
    {
        UserAction,
        Method,
        ImplicitAction,
    }
}
