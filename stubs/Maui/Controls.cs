// Stand-in for Microsoft.Maui's application model (Application, Window, pages, views, dispatcher, Size): plain
// objects the browser host drives; no native UI.
namespace Microsoft.Maui
{
    public interface IApplication;

    public interface IActivationState;

    public interface IPlatformApplication
    {
        static IPlatformApplication? Current { get; set; }

        IServiceProvider Services { get; }

        IApplication Application { get; }
    }

    /// <summary>The platform delegate of an iOS or Mac Catalyst app; here the browser host's start.</summary>
    public abstract class MauiUIApplicationDelegate : IPlatformApplication
    {
        protected MauiUIApplicationDelegate()
        {
        }

        protected abstract Hosting.MauiApp CreateMauiApp();

        internal Hosting.MauiApp? App { get; private set; }

        internal Hosting.MauiApp Launch() => App = CreateMauiApp();

        public IServiceProvider Services => App!.Services;

        public IApplication Application => (IApplication)Services.GetService(typeof(IApplication))!;
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool Dispatch(Action action);

        bool DispatchDelayed(TimeSpan delay, Action action);
    }

    /// <summary>Runs work off the caller's thread, as the one UI thread would later.</summary>
    internal sealed class PoolDispatcher : IDispatcher
    {
        public static readonly PoolDispatcher Instance = new();

        /// <summary>
        /// Queues the action on the thread pool and returns true, where MAUI posts it to the single
        /// UI thread; two actions dispatched here can run at the same time.
        /// </summary>
        public bool Dispatch(Action action) => ThreadPool.QueueUserWorkItem(_ => action());

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => action(), TaskScheduler.Default);
            return true;
        }
    }
}

namespace Microsoft.Maui.Graphics
{
    public readonly record struct Size(double Width, double Height);
}

namespace Microsoft.Maui.Controls
{
    using Microsoft.Maui.Dispatching;

    public abstract class Element
    {
        public IDispatcher Dispatcher => PoolDispatcher.Instance;
    }

    public class VisualElement : Element
    {
        public event EventHandler? Loaded;

        public Window? Window { get; internal set; }

        /// <summary>
        /// Returns true and moves no focus, since no native view exists; MAUI's Focus asks the
        /// platform and can return false.
        /// </summary>
        public bool Focus() => true;

        internal void RaiseLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
    }

    public class View : VisualElement;

    public class Page : VisualElement;

    public class ContentPage : Page
    {
        public View? Content { get; set; }
    }

    public sealed class ElementHandler
    {
        public object? PlatformView { get; init; }
    }

    public class Window : Element
    {
        public Window(Page page) => Page = page;

        public Page Page { get; }

        public string? Title { get; set; }

        /// <summary>
        /// The size and its limits are only stored; no native window reads them.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public double MinimumWidth { get; set; }

        public double MinimumHeight { get; set; }

        public double MaximumWidth { get; set; }

        public double MaximumHeight { get; set; }

        public ElementHandler? Handler { get; internal set; }

        public event EventHandler? Created;

        public event EventHandler? Activated;

        internal void RaiseCreated() => Created?.Invoke(this, EventArgs.Empty);

        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class Application : Element, IApplication
    {
        public static Application? Current { get; internal set; }

        internal Action? Quitting { get; set; }

        internal Window? OpenedWindow { get; set; }

        protected internal virtual Window CreateWindow(IActivationState? activationState) =>
            throw new NotImplementedException("The application creates no window.");

        public void Quit() => Quitting?.Invoke();
    }
}
