namespace Jalronor.Sdk.Ui;

/// <summary>
/// A value that tells whoever observes it when it changes, so only the region of a screen that
/// draws it is drawn again (see <see cref="ObservedRegion{T}" />).
/// </summary>
/// <remarks>
/// A value set equal to the one held, by the comparer given or the default one, is no change and
/// tells no one.
/// </remarks>
public sealed class ObservedState<T>
{
    private readonly IEqualityComparer<T> _comparer;
    private readonly Lock _gate = new();
    private Action[] _observers = [];
    private T _value;

    public ObservedState()
        : this(default!, null)
    {
    }

    public ObservedState(T value)
        : this(value, null)
    {
    }

    /// <param name="value">The first value.</param>
    /// <param name="comparer">What decides that a value set is a change; the default comparer when null.</param>
    public ObservedState(T value, IEqualityComparer<T>? comparer)
    {
        _value = value;
        _comparer = comparer ?? EqualityComparer<T>.Default;
    }

    /// <summary>The value held now.</summary>
    public T Value
    {
        get
        {
            using var _ = _gate.EnterScope();
            return _value;
        }
    }

    /// <summary>Holds <paramref name="value" />, and tells the observers when it differs from the value held.</summary>
    public void Set(T value)
    {
        Action[] observers;
        using (_gate.EnterScope())
        {
            if (_comparer.Equals(_value, value))
            {
                return;
            }

            _value = value;
            observers = _observers;
        }

        // Told outside the gate, so an observer that reads the value does not wait on it.
        foreach (var observer in observers)
        {
            observer();
        }
    }

    /// <summary>Holds what <paramref name="change" /> makes of the value held.</summary>
    public void Update(Func<T, T> change)
    {
        ArgumentNullException.ThrowIfNull(change);
        Set(change(Value));
    }

    /// <summary>Tells <paramref name="changed" /> of every change until the result is disposed.</summary>
    public IDisposable Observe(Action changed)
    {
        ArgumentNullException.ThrowIfNull(changed);
        using (_gate.EnterScope())
        {
            _observers = [.. _observers, changed];
        }

        return new Observation(this, changed);
    }

    private void Forget(Action changed)
    {
        using var _ = _gate.EnterScope();
        var at = Array.IndexOf(_observers, changed);
        if (at >= 0)
        {
            _observers = [.. _observers[..at], .. _observers[(at + 1)..]];
        }
    }

    private sealed class Observation(ObservedState<T> state, Action changed) : IDisposable
    {
        private ObservedState<T>? _state = state;

        public void Dispose()
        {
            _state?.Forget(changed);
            _state = null;
        }
    }
}
