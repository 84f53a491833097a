using System.Runtime.InteropServices;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

internal static unsafe partial class CatalystWindowClosing
{
    // Takes over windowShouldClose: of a window delegate's class, once per class, so a close the
    // guards may veto is decided later on the UI thread.
    private static void Replace(nint type)
    {
        if (!OperatingSystem.IsMacCatalyst() || type == 0)
            return;

        lock (Gate)
        {
            if (Replaced.ContainsKey(type))
                return;

            var selector = ObjCRuntime.Selector.GetHandle("windowShouldClose:");
            Replaced[type] = ReplaceMethod(type, selector, (nint)(delegate* unmanaged<nint, nint, nint, byte>)&ShouldClose, ShouldCloseTypes);
        }
    }

    [UnmanagedCallersOnly]
    private static byte ShouldClose(nint self, nint selector, nint sender)
    {
        var lifetime = DesktopLifetimeHooks.Lifetime();

        if (lifetime is null || lifetime.Ending || !lifetime.HasGuards)
            return 1;

        DesktopLifetimeHooks.RequestCloseLater(lifetime);
        return 0;
    }
}
