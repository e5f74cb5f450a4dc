namespace Calriro.Controls;

/// <summary>
/// Undo and redo over whole states. The history holds the current state and at most
/// <c>limit</c> states in all; pushing after an undo drops the states that could be redone.
/// </summary>
public sealed class UndoHistory<T>(int limit) where T : class
{
    private readonly List<T> _states = new();
    private int _current = -1;

    /// <summary>Starts over with <paramref name="state"/> as the only state.</summary>
    public void Reset(T state)
    {
        _states.Clear();
        _states.Add(state);
        _current = 0;
    }

    public void Push(T state)
    {
        _states.RemoveRange(_current + 1, _states.Count - _current - 1);
        _states.Add(state);
        if (_states.Count > limit) _states.RemoveAt(0);
        _current = _states.Count - 1;
    }

    /// <summary>The state before the current one, or null when there is none.</summary>
    public T? Undo() => _current > 0 ? _states[--_current] : null;

    /// <summary>The state after the current one, or null when there is none.</summary>
    public T? Redo() => _current + 1 < _states.Count ? _states[++_current] : null;
}

/// <summary>A read-only list of one item.</summary>
public sealed class SingleItemList<T>(T item) : IReadOnlyList<T>
{
    public T this[int index] => index == 0 ? item : throw new ArgumentOutOfRangeException(nameof(index));

    public int Count => 1;

    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
