using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

internal interface IClusterTabNames
{
    string TitleOf(ClusterTab tab);

    string NameOf(ClusterTab tab);
}

/// <summary>
/// Subclasses supply Key. Icon and Modified default to none and false.
/// </summary>
internal abstract class ClusterTab : IEditorTab, IEditorSessionTab
{
    /// <summary>The unique key within the window.</summary>
    public abstract string Key { get; }

    /// <summary>What the tab shows.</summary>
    public required ResourceKindView Kind { get; set; }

    public required IClusterTabNames Names { get; init; }

    /// <summary>The title as the view shows it.</summary>
    public string Title => Names.TitleOf(this);

    string IEditorTab.Name
    {
        get
        {
            var name = Names.NameOf(this);
            // Names over 32 characters become 31 characters plus an ellipsis, so a 40-character
            // name shows as 32.
            return name.Length <= 32 ? name : string.Concat(name.AsSpan(0, 31), "…");
        }
    }

    public virtual string? Icon => null;

    public virtual bool Modified => false;

    /// <summary>Whether the user is looking at it right now.</summary>
    public bool InView { get; set; } = true;

    /// <summary>Whether it still needs its first read.</summary>
    public bool DrawDue { get; set; }

    /// <summary>Whether opening it shows the window if it is tucked away: unseen history until it reads, a change's diff until it all lands, and a log the quiet window while it speaks.</summary>
    public bool OpensTheWindow { get; set; }

    /// <summary>Whether the next paint shows nothing but the first read, so the window keeps it to itself.</summary>
    public virtual bool AwaitsItsFirstReading => false;

    /// <summary>What the tab read last, as the view shows it.</summary>
    public ObservedState<long> Drawn { get; } = new(0L);
}
