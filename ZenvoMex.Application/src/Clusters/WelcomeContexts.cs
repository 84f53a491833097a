using Jalronor.Sdk.Desktop.Projects;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>What the welcome window is asked to hold between renders: the
/// clusters on the shelf, the lines the library's own sort wrote from them, and
/// which of them opens when chosen.
///
/// The lines are not built here. Their order and their per-cluster wording both
/// come from the library — <see cref="ClusterContextView.NewestFirst"/> gives
/// the order and the shared format gives the text — so the line that opened the
/// welcome window and the line that is drawn afterwards cannot come apart.
/// Building it once here is what keeps a selection index honest across them,
/// which a second hand-written list would not.</summary>
public sealed class WelcomeContexts
{
    /// <summary>
    /// Names of the contexts not marked incomplete, compared ordinally. Opens answers from this set
    /// alone.
    /// </summary>
    private readonly HashSet<string> _whole;

    public WelcomeContexts(ClusterContextList list, ProjectListLines lines, int shown, string? selected)
    {
        // The list and lines are required. Selected may be null, meaning nothing is marked.
        ArgumentNullException.ThrowIfNull(list);
        ArgumentNullException.ThrowIfNull(lines);

        List = list;
        Lines = lines;
        // Shown is kept as given and is not checked against Count.
        Shown = shown;
        Selected = selected;

        // Sized for every context even though incomplete ones are skipped. A duplicated name is
        // stored once.
        _whole = new HashSet<string>(list.Contexts.Count, StringComparer.Ordinal);
        foreach (var context in list.Contexts)
        {
            if (!context.IsIncomplete)
            {
                _whole.Add(context.Name);
            }
        }
    }

    /// <summary>Every context there is, in the order the library sorted them.
    ///
    /// Lines in the same order, which is how <see cref="Chosen"/> finds the name
    /// a rendering pass did not know when it built them.</summary>
    public ClusterContextList List { get; }

    public ProjectListLines Lines { get; }

    /// <summary>How many of them the window lists.</summary>
    public int Shown { get; }

    /// <summary>How many there are in all.</summary>
    public int Count => List.Contexts.Count;

    /// <summary>The name already marked; none is left bare.</summary>
    public string? Selected { get; }

    /// <summary>The name the picked line stands for.
    ///
    /// A pass that did not know the name also did not produce the line, so a
    /// name that is given here is never avoidable.</summary>
    public string? Chosen(string? selected) =>
        Lines.Resolve(selected is null ? null : ProjectListSelection.OfProject(selected))?.Project;

    /// <summary>Whether the context opens what it names.
    ///
    /// True when the kubeconfig it names can load, with or without the login
    /// the dialog is about to ask for. A context the file does not name at all
    /// — knowledge about it entered by hand — is not among the read: there is
    /// nothing it could open.</summary>
    public bool Opens(string? name) => name is not null && _whole.Contains(name);
}
