namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>The edits that turn one string into another.</summary>
internal static class TextDiff
{
    /// <summary>The edits that turn <paramref name="before"/> into <paramref name="after"/>. The shared prefix and suffix are stripped, so only the middle is diffed; past the cap the middle is one replace.</summary>
    public static IReadOnlyList<TextChange> Changes(string before, string after)
    {
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);
        int prefix = before.AsSpan().CommonPrefixLength(after);
        // The suffix may not reach into the prefix, so it is bounded by the shorter string less
        // the prefix; for "aa" to "aaa" the prefix is 2 and no suffix is taken.
        int suffix = Math.Min(before.Length, after.Length) - prefix;
        int matching = 0;
        while (matching < suffix && before[before.Length - matching - 1] == after[after.Length - matching - 1])
            matching++;
        ReadOnlySpan<char> x = before.AsSpan(prefix, before.Length - prefix - matching);
        ReadOnlySpan<char> y = after.AsSpan(prefix, after.Length - prefix - matching);
        if (x.IsEmpty && y.IsEmpty) return [];
        if (!x.IsEmpty && !y.IsEmpty && Script(x, y) is { } script)
            return Grouped(script, y, prefix);
        // One replace covers a pure insert, a pure delete, or a middle whose script passed the
        // cap.
        return [new TextChange { From = prefix, To = before.Length - matching, Insert = y.ToString() }];
    }

    /// <summary>Myers' edit script between two strings, as inserts and deletes with their positions in <paramref name="x"/> and <paramref name="y"/>; null when more than the cap of edits would be needed.</summary>
    private static List<(bool Insert, int X, int Y)>? Script(ReadOnlySpan<char> x, ReadOnlySpan<char> y)
    {
        int m = x.Length, n = y.Length;
        int cap = Math.Min(m + n, 2000), width = cap + 1;
        // Diagonals run from -cap-1 to cap+1, offset by width so k-1 and k+1 stay inside the array
        // at every edge.
        int[] v = new int[2 * cap + 3];
        var trace = new List<int[]>();
        for (int d = 0; d <= cap; d++)
        {
            trace.Add((int[])v.Clone()); // the furthest points before round d, for the backtrack
            for (int k = -d; k <= d; k += 2)
            {
                // Step down from diagonal k+1 (an insert) when it reached further, else right from
                // k-1 (a delete); the edges -d and d each have only one neighbour.
                int xEnd = k == -d || k != d && v[width + k - 1] < v[width + k + 1] ? v[width + k + 1] : v[width + k - 1] + 1, yEnd = xEnd - k;
                while (xEnd < m && yEnd < n && x[xEnd] == y[yEnd]) { xEnd++; yEnd++; }
                v[width + k] = xEnd;
                if (xEnd >= m && yEnd >= n) return Backtracked(trace, width, m, n);
            }
        }
        return null;
    }

    /// <summary>The script read back from the stored rounds of the forward search, in order from the start of the strings.</summary>
    private static List<(bool Insert, int X, int Y)> Backtracked(List<int[]> trace, int width, int m, int n)
    {
        var reversed = new List<(bool, int, int)>();
        int ox = m, oy = n;
        for (int d = trace.Count - 1; d > 0; d--)
        {
            int[] band = trace[d];
            int k = ox - oy;
            // The same choice as the forward search, made on the furthest points saved before
            // round d.
            bool insert = k == -d || k != d && band[width + k - 1] < band[width + k + 1];
            int pk = insert ? k + 1 : k - 1, xs = band[width + pk], ys = xs - pk;
            while (ox > xs && oy > ys) { ox--; oy--; } // back along the matching run
            // Each step records the point it leaves: a delete of x[xs], or an insert of y[ys]
            // before x[xs].
            reversed.Add(insert ? (true, xs, ys) : (false, xs, ys));
            ox = xs;
            oy = ys;
        }
        reversed.Reverse();
        return reversed;
    }

    /// <summary>The script back into edits, shifted past the shared prefix.</summary>
    private static List<TextChange> Grouped(List<(bool Insert, int X, int Y)> script, ReadOnlySpan<char> y, int shift)
    {
        int? from = null; int to = 0;
        var changes = new List<TextChange>();
        var inserted = new System.Text.StringBuilder();
        void Close()
        {
            if (from is null) return;
            changes.Add(new() { From = from.Value + shift, To = to + shift, Insert = inserted.ToString() });
            inserted.Clear();
        }
        foreach (var (insert, position, yIndex) in script)
        {
            // A new edit begins whenever the script skips matching text; deletes and inserts at
            // the same place join into one replace.
            if (from is null || position != to)
            {
                Close();
                from = position;
                to = position;
            }
            if (insert) inserted.Append(y[yIndex]);
            else to = position + 1;
        }
        Close();
        return changes;
    }
}
