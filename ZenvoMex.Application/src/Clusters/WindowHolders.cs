namespace ZenvoMex.Application.Clusters;

/// <summary>Who holds each cluster's Settings window.
///
/// One per window kind and per process. The holders record is what decides a new
/// edit window overwrites the old one rather than stacking a second window on top
/// of it.</summary>
internal abstract class WindowHolders<TWindow>
    where TWindow : class
{
    /// <summary>
    /// Guards every read and change of the holder lists, so Hold and Release from different threads
    /// see one order.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Per context, the windows in the order they registered. Index 0 is the holder.
    /// </summary>
    private readonly Dictionary<string, List<TWindow>> _holders = new(StringComparer.Ordinal);

    /// <summary>Registers a window as a holder.
    ///
    /// The return says whether the window is now the holder; it is not when a
    /// window opened earlier for the cluster still is, and that one keeps the
    /// position the cluster is shown at.</summary>
    public bool Hold(string context, TWindow window)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(window);

        using (_gate.EnterScope())
        {
            if (!_holders.TryGetValue(context, out var held))
            {
                _holders[context] = [window];
                return true;
            }

            // A window registering twice keeps its first place instead of being appended again.
            if (!held.Contains(window))
            {
                held.Add(window);
            }

            // True only for the oldest registered window. A later one waits behind it.
            return held[0] == window;
        }
    }

    /// <summary>Unregisters a window, returning the window that holds the cluster
    /// now — <c>null</c> when there is none, and the window still open when this one
    /// was not the holder.</summary>
    public TWindow? Release(string context, TWindow window)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(window);

        using (_gate.EnterScope())
        {
            if (!_holders.TryGetValue(context, out var held))
            {
                return null;
            }

            // Taken before removal, because Remove shifts the next window into index 0.
            var wasTheHolder = held.Count > 0 && held[0] == window;
            held.Remove(window);

            if (held.Count == 0)
            {
                // The emptied entry is dropped, so the next Hold for this context starts a new
                // list and becomes the holder.
                _holders.Remove(context);
                return null;
            }

            // When the holder leaves, the next-oldest window takes its place and is returned.
            return wasTheHolder ? held[0] : null;
        }
    }
}
