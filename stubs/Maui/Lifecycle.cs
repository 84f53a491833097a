// Stand-in for Microsoft.Maui.LifecycleEvents: the iOS handlers are kept; the browser host raises FinishedLaunching
// once the app is built and SceneOnActivated when a browser connects.
using Microsoft.Maui.Hosting;
using UIKit;
using Foundation;

namespace Microsoft.Maui.LifecycleEvents
{
    public interface ILifecycleBuilder;

    public interface IiOSLifecycleBuilder : ILifecycleBuilder
    {
        IiOSLifecycleBuilder FinishedLaunching(Func<UIApplication, NSDictionary?, bool> handler);

        IiOSLifecycleBuilder SceneOnActivated(Action<UIScene> handler);
    }

    public static class LifecycleExtensions
    {
        public static MauiAppBuilder ConfigureLifecycleEvents(this MauiAppBuilder builder, Action<ILifecycleBuilder> configure)
        {
            configure(new Events());
            return builder;
        }

        public static ILifecycleBuilder AddiOS(this ILifecycleBuilder builder, Action<IiOSLifecycleBuilder> configure)
        {
            configure((IiOSLifecycleBuilder)builder);
            return builder;
        }

        sealed class Events : IiOSLifecycleBuilder
        {
            public IiOSLifecycleBuilder FinishedLaunching(Func<UIApplication, NSDictionary?, bool> handler)
            {
                Launched.Add(handler);
                return this;
            }

            public IiOSLifecycleBuilder SceneOnActivated(Action<UIScene> handler)
            {
                Activated.Add(handler);
                return this;
            }
        }

        internal static List<Func<UIApplication, NSDictionary?, bool>> Launched { get; } = [];

        internal static List<Action<UIScene>> Activated { get; } = [];
    }
}
