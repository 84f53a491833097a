using System.Runtime.InteropServices;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

internal static unsafe partial class CatalystTermination
{
    // Routes applicationShouldTerminate: of the shared NSApplication through the session's close
    // guards. Off Mac Catalyst there is no NSApplication, and the platform ends the app its own way.
    public static void Intercept()
    {
        if (!OperatingSystem.IsMacCatalyst())
            return;

        lock (Gate)
        {
            var application = SharedApplication();

            // Installed once: later scene activations find it in place.
            if (_replaced || application == 0)
                return;

            var type = ObjectGetClass(application);
            var selector = ObjCRuntime.Selector.GetHandle("applicationShouldTerminate:");
            _original = MethodGetImplementation(ClassGetInstanceMethod(type, selector));
            ReplaceMethod(type, selector, (nint)(delegate* unmanaged<nint, nint, nint, ulong>)&ShouldTerminate, ShouldTerminateTypes);
            _replaced = true;
        }
    }

    [UnmanagedCallersOnly]
    private static ulong ShouldTerminate(nint self, nint selector, nint sender)
        => (ulong)(DesktopLifetimeHooks.Lifetime()?.ShouldTerminate() ?? TerminationReply.Now);
}
