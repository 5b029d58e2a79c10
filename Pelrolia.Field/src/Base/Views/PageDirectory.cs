/*
 * Gives pages fixed string keys; most properties return their own name via nameof.
 */
namespace Pelrolia.Field.Base.Views;

public static class PageDirectory
{
    public static string Login => nameof(Login);
    public static string Map => nameof(Map);
    public static string NoAccess => nameof(NoAccess);
    public static string Offline => nameof(Offline);
    public static string Initialization => nameof(Initialization);
    public static string Settings => nameof(Settings);
    public static string Permissions => nameof(Permissions);
    /// <summary>
    /// Returns "Task", not "TaskDetails", so this key differs from its property name.
    /// </summary>
    public static string TaskDetails => "Task";
}
