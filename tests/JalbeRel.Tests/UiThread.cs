using System.Reflection;
using System.Runtime.CompilerServices;

namespace JalbeRel.Tests;

/// <summary>
/// The view models hold static brushes, and creating a brush needs a UI thread. There is no window
/// in the tests, so Uno's dispatcher is told that every thread has access and runs work inline.
/// Depends on the pinned Uno version's internal NativeDispatcher fields.
/// </summary>
internal static class UiThread
{
    [ModuleInitializer]
    internal static void RunInline()
    {
        var dispatcher = typeof(Microsoft.UI.Dispatching.DispatcherQueue).Assembly
            .GetType("Uno.UI.Dispatching.NativeDispatcher", throwOnError: true)!;
        const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        var access = dispatcher.GetField("HasThreadAccessOverride", flags)!;
        access.SetValue(null, (Func<bool>)(() => true));
        var dispatch = dispatcher.GetField("DispatchOverride", flags)!;
        var priority = dispatch.FieldType.GetGenericArguments()[1];
        var run = typeof(UiThread).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic)!.MakeGenericMethod(priority);
        dispatch.SetValue(null, Delegate.CreateDelegate(dispatch.FieldType, run));
    }

    private static void Run<TPriority>(Action action, TPriority priority) => action();
}
