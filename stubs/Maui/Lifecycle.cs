// Stand-in for Microsoft.Maui.LifecycleEvents: the iOS handlers are accepted; nothing off Apple fires them.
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
            /// <summary>
            /// Both methods drop the handler without storing it, so MAUI's iOS calls to them have
            /// no counterpart here.
            /// </summary>
            public IiOSLifecycleBuilder FinishedLaunching(Func<UIApplication, NSDictionary?, bool> handler) => this;

            public IiOSLifecycleBuilder SceneOnActivated(Action<UIScene> handler) => this;
        }
    }
}
