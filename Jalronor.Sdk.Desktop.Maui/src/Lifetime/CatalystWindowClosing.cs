/*
 * Walks every window of the shared NSApplication and hands the runtime class of each window's
 * delegate to Replace, using raw Objective-C messaging.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

internal static partial class CatalystWindowClosing
{
    private const string ObjectiveC = "/usr/lib/libobjc.dylib";

    // BOOL, taking the id sender.
    private const string ShouldCloseTypes = "c@:@";

    private static readonly Lock Gate = new();

    private static readonly Dictionary<nint, nint> Replaced = [];

    public static void Intercept()
    {
        // If NSApplication is missing its class handle is zero, and a message to nil yields zero,
        // which the check below catches.
        var application = Send(Class.GetHandle("NSApplication"), Selector.GetHandle("sharedApplication"));

        if (application == 0)
            return;

        // Wraps the native windows array so its count and items can be read.
        var windows = Runtime.GetNSObject<NSArray>(Send(application, Selector.GetHandle("windows")));

        if (windows is null)
            return;

        for (nuint index = 0; index < windows.Count; index++)
        {
            var windowDelegate = Send(windows.ValueAt(index), Selector.GetHandle("delegate"));

            // Windows without a delegate are skipped; windows whose delegates share a class pass
            // that class to Replace again.
            if (windowDelegate != 0)
                Replace(ObjectGetClass(windowDelegate));
        }
    }

    [LibraryImport(ObjectiveC, EntryPoint = "objc_msgSend")]
    private static partial nint Send(nint receiver, nint selector);

    [LibraryImport(ObjectiveC, EntryPoint = "object_getClass")]
    private static partial nint ObjectGetClass(nint instance);

    [LibraryImport(ObjectiveC, EntryPoint = "class_replaceMethod", StringMarshalling = StringMarshalling.Utf8)]
    internal static partial nint ReplaceMethod(nint type, nint selector, nint implementation, string types);

}
