// Stand-in for the Apple bindings (UIKit, Foundation, ObjCRuntime, CoreGraphics, UniformTypeIdentifiers) that the
// Catalyst files name: they compile and, off Apple, take their non-Catalyst path (no class is ever found).
namespace CoreGraphics
{
    public readonly record struct CGRect(double X, double Y, double Width, double Height);
}

namespace Foundation
{
    [Flags]
    public enum NSKeyValueObservingOptions : ulong
    {
        New = 1,
        Initial = 4,
    }

    public sealed class NSObservedChange;

    public class NSObject
    {
        public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer) =>
            throw new PlatformNotSupportedException();
    }

    public sealed class NSArray : NSObject
    {
        /// <summary>
        /// Always 0 here, whereas the real NSArray reports its element count.
        /// </summary>
        public nuint Count => 0;

        public nint ValueAt(nuint index) => throw new PlatformNotSupportedException();
    }

    public sealed class NSDictionary : NSObject;

    public sealed class NSError : NSObject;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace ObjCRuntime
{
    public static class Class
    {
        /// <summary>
        /// Always 0 here, so every class reads as not found, while the real call returns the
        /// registered Objective-C class handle.
        /// </summary>
        public static nint GetHandle(string name) => 0;
    }

    public static class Selector
    {
        public static nint GetHandle(string name) => 0;
    }

    public static class Runtime
    {
        public static T? GetNSObject<T>(nint handle) where T : Foundation.NSObject => null;
    }
}

namespace UIKit
{
    using CoreGraphics;
    using Foundation;

    public class UIScene : NSObject;

    public sealed class UIWindowSceneGeometry
    {
        public CGRect SystemFrame { get; init; }
    }

    public class UIWindowSceneGeometryPreferences;

    public sealed class UIWindowSceneGeometryPreferencesMac(CGRect systemFrame) : UIWindowSceneGeometryPreferences
    {
        public CGRect SystemFrame { get; } = systemFrame;
    }

    public sealed class UIWindowScene : UIScene
    {
        public UIWindowSceneGeometry EffectiveGeometry => throw new PlatformNotSupportedException();

        public void RequestGeometryUpdate(UIWindowSceneGeometryPreferences preferences, Action<NSError> errorHandler) =>
            throw new PlatformNotSupportedException();
    }

    public sealed class UIWindow : NSObject
    {
        public UIWindowScene? WindowScene => null;
    }
}

namespace UniformTypeIdentifiers
{
    public sealed class UTType
    {
        public bool Dynamic => true;

        public string Identifier => "public.data";

        /// <summary>No type registry off Apple: every extension is unknown.</summary>
        public static UTType? CreateFromExtension(string extension) => null;
    }
}
