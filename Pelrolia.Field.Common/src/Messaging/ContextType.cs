/*
 * Two message contexts, Task and Main; Map and TasksContext share Main's value.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Pelrolia.Field.Common.Messaging;


public enum ContextType
{
    Task,
    Main,
    Map = Main,
    TasksContext = Main
}
