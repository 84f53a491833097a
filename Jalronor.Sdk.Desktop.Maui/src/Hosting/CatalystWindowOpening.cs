/*
 * Holds back a MAUI window's release on Mac Catalyst until its scene's frame has gone through a
 * requested size, then calls letGo. On Catalyst 16 and later, the window's Created event starts a
 * key-value observer on the scene's geometry. Each observer report, the Activated event and each
 * delayed re-check feed the current frame into a WindowOpening, whose answer decides whether to
 * request the size, look again later, or stop. Older systems skip all of this and release on first
 * activation. All state lives in closures of one HoldUntilSettled call, and Stop marks it done so
 * that later callbacks do nothing.
 */
using System;
using System.Runtime.Versioning;
using Jalronor.Sdk.Desktop.Layout;
using Foundation;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UIKit;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Opens a Mac Catalyst window at a known point and size, which Catalyst has
/// no settable model for.
/// </summary>
#nullable enable
internal static class CatalystWindowOpening
{

    /// <summary>
    /// Passed to each WindowOpening as its Attempts limit.
    /// </summary>
    private const int Attempts = 5;

    /// <summary>
    /// Key path watched on the scene by the key-value observer.
    /// </summary>
    private const string Geometry = "effectiveGeometry";

    /// <summary>
    /// Delay before a scheduled re-check of the scene's frame.
    /// </summary>
    private static readonly TimeSpan LookAgainAfter = TimeSpan.FromMilliseconds(200);

    public static void OpenAt(Window window, Size size, Action letGo)
    {
        // Scene geometry requests need Catalyst 16, so older systems only wait for activation.
        if (OperatingSystem.IsMacCatalystVersionAtLeast(16))
        {
            HoldUntilSettled(window, size, letGo);
            return;
        }

        window.Activated += Open;

        void Open(object? sender, EventArgs e)
        {
            // Unsubscribing first makes letGo run for the first activation only.
            window.Activated -= Open;
            letGo();
        }
    }

    [SupportedOSPlatform("maccatalyst16.0")]
    private static void HoldUntilSettled(Window window, Size size, Action letGo)
    {
        var opening = new WindowOpening { Width = size.Width, Height = size.Height, Attempts = Attempts };
        var activated = false;
        UIWindowScene? opened = null;
        IDisposable? watch = null;
        var done = false;

        window.Created += MauiCreated;
        window.Activated += MauiActivated;

        void MauiCreated(object? sender, EventArgs e)
        {
            window.Created -= MauiCreated;

            // Without a native UIWindow that has a scene there is nothing to observe, so the wait
            // ends at once and letGo runs.
            if (window.Handler?.PlatformView is not UIWindow { WindowScene: UIWindowScene scene })
            {
                Stop();
                return;
            }

            opened = scene;
            // The Initial option makes the observer report the current geometry immediately,
            // before any change.
            watch = scene.AddObserver(Geometry, NSKeyValueObservingOptions.New | NSKeyValueObservingOptions.Initial, _ => Observe(scene));

            // The opening may have been given up while the observer was added,
            // so the watch must not be left behind.
            if (done)
                watch.Dispose();
        }

        void MauiActivated(object? sender, EventArgs e)
        {
            window.Activated -= MauiActivated;
            // Set before observing so that WindowOpening sees the activation; if Created has not
            // yet found a scene, the next observer report carries this flag instead.
            activated = true;

            if (opened is not null)
                Observe(opened);
        }

        void Observe(UIWindowScene scene)
        {
            if (done)
                return;

            var frame = scene.EffectiveGeometry.SystemFrame;

            // Any step other than the three handled below does nothing further.
            switch (opening.Observe(frame.X, frame.Y, frame.Width, frame.Height, activated))
            {
                default:
                    return;

                case WindowOpeningStep.Ask:
                    Ask(scene, frame, size);
                    LookAgain(scene);
                    break;

                case WindowOpeningStep.Settled:
                    LookAgain(scene);
                    break;

                case WindowOpeningStep.Abandoned:
                    Stop();
                    break;
            }
        }

        void LookAgain(UIWindowScene scene)
        {
            // Snapshot of the observation count, so the delayed check re-observes only if WaitsOn
            // accepts this snapshot when the timer fires.
            var seen = opening.Observed;

            window.Dispatcher.DispatchDelayed(LookAgainAfter, () =>
            {
                if (opening.WaitsOn(seen))
                    Observe(scene);
            });
        }

        void Stop()
        {
            // Makes Stop idempotent, so letGo runs once however many paths reach here.
            if (done)
                return;

            done = true;
            window.Activated -= MauiActivated;
            watch?.Dispose();
            letGo();
        }
    }

    /// <summary>
    /// Keeps the frame's current origin and asks only for the new width and height; the completion
    /// ignores any error.
    /// </summary>
    [SupportedOSPlatform("maccatalyst16.0")]
    private static void Ask(UIWindowScene scene, CoreGraphics.CGRect frame, Size size)
        => scene.RequestGeometryUpdate(
            new UIWindowSceneGeometryPreferencesMac(new CoreGraphics.CGRect((double)frame.X, (double)frame.Y, size.Width, size.Height)),
            _ => { }
        );
}
