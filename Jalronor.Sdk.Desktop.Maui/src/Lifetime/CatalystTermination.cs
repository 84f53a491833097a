/*
 * Answers the shared NSApplication's pending applicationShouldTerminate: through raw Objective-C
 * runtime calls, looking the application up by class name on each reply.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

internal static partial class CatalystTermination
{

    /// <summary>
    /// Every runtime function imported below binds to this library.
    /// </summary>
    private const string ObjectiveC = "/usr/lib/libobjc.dylib";

    // Objective-C type encoding of applicationShouldTerminate:.
    private const string ShouldTerminateTypes = "Q@:@";

    private static readonly Lock Gate = new();
    private static bool _replaced;
    private static nint _original;

    // Answers a pending applicationShouldTerminate: of the shared NSApplication.
    public static void Reply(bool allowed)
    {
        // Zero when NSApplication is not available, in which case no reply is sent.
        var application = SharedApplication();

        if (application != 0)
            Send(application, Selector.GetHandle("replyToApplicationShouldTerminate:"), (byte)(allowed ? 1 : 0));
    }

    private static nint SharedApplication()
    {
        var application = Class.GetHandle("NSApplication");

        // Class.GetHandle gives zero for an unknown class, so sharedApplication is only sent to a
        // real class.
        return application == 0
            ? 0
            : Send(application, Selector.GetHandle("sharedApplication"));
    }

    /// <summary>
    /// The same objc_msgSend entry point is imported under two signatures, one for each message
    /// shape used here.
    /// </summary>
    [LibraryImport(ObjectiveC, EntryPoint = "objc_msgSend")]
    private static partial nint Send(nint receiver, nint selector);

    [LibraryImport(ObjectiveC, EntryPoint = "objc_msgSend")]
    private static partial void Send(nint receiver, nint selector, byte argument);

    [LibraryImport(ObjectiveC, EntryPoint = "object_getClass")]
    private static partial nint ObjectGetClass(nint instance);

    [LibraryImport(ObjectiveC, EntryPoint = "class_getInstanceMethod")]
    private static partial nint ClassGetInstanceMethod(nint type, nint selector);

    [LibraryImport(ObjectiveC, EntryPoint = "method_getImplementation")]
    private static partial nint MethodGetImplementation(nint method);

    [LibraryImport(ObjectiveC, EntryPoint = "class_replaceMethod", StringMarshalling = StringMarshalling.Utf8)]
    internal static partial nint ReplaceMethod(nint type, nint selector, nint implementation, string types);

}
