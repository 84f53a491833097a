#pragma warning disable CA1812,CP0003

using System.Globalization;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>
/// Mostra itens em arvore, cada um no seu nivel.
/// </summary>
public sealed class Tree : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// E o pacote JavaScript desta arvore, o que a deixa mover-se com o
    /// teclado e chamar por ver.
    /// </summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Trees/Tree.razor.js";

    private static int _trees;

    private readonly string _generated = FormattableString.Invariant($"tree-{Interlocked.Increment(ref _trees)}");
    private ElementReference _tree;
    private IJSObjectReference? _module;

    private IReadOnlyList<Row> _rows =
        Array.Empty<Row>();

    private string? _revealed;

    /// <summary>
    /// E o id desta arvore, que gera um quando falta.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// E o nome da arvore, que e o que os leitores de ecra dizem.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// E o que esta na arvore.
    /// </summary>
    [Parameter]
    public IReadOnlyList<TreeItem> Items { get; set; } = [];

    /// <summary>
    /// The items and the open branches laid out together; given, they stand in for
    /// <see cref="Items"/> and <see cref="Expanded"/>.
    /// </summary>
    [Parameter]
    public TreeRows? Rows { get; set; }

    /// <summary>Whether a click on a leaf also activates it, as a double click does.</summary>
    [Parameter]
    public bool ActivatesOnClick { get; set; }

    /// <summary>
    /// E o que esta aberto, e chega por ligacao: e da quem pergunta dizer que
    /// se abre e que se fecha, para que a arvore possa obrigar, para nao
    /// esconder o que esta selecionado.
    /// </summary>
    [Parameter]
    public IReadOnlySet<string>? Expanded { get; set; }

    /// <summary>
    /// E para dizer em que a arvore quer que o estado passe.
    /// </summary>
    [Parameter]
    public EventCallback<IReadOnlySet<string>> ExpandedChanged { get; set; }

    /// <summary>
    /// E o que esta selecionado, e chega por ligacao.
    /// </summary>
    [Parameter]
    public string? Selected { get; set; }

    /// <summary>
    /// E para dizer que a arvore quer que o que esta selecionado passe a ser
    /// outro, que e quem manda no estado.
    /// </summary>
    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>
    /// E quando o que quem usa quer, aberto, e a chave dele.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnActivate { get; set; }

    /// <summary>
    /// E quando o que quem usa pede a janela de um clique direito, e so por
    /// cima de um item ou da arvore.
    /// </summary>
    [Parameter]
    public EventCallback<TreeMenuRequest> OnMenu { get; set; }

    /// <summary>
    /// E quando o que quem usa procura, e so se ha quem escute.
    /// </summary>
    [Parameter]
    public EventCallback OnFind { get; set; }

    /// <summary>
    /// E quando o que quem usa quer que se mude o nome de um, ao que fica a
    /// cargo de quem usa: a arvore so diz qual.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnRename { get; set; }

    /// <summary>
    /// E quando o que quem usa quer tirar um, e so diz qual.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnRemove { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = default!;

    [Inject]
    private Keyboard Keys { get; set; } = default!;

    private string TheId =>
        Id is { Length: > 0 } id ? id : _generated;

    private IReadOnlyList<Row> Shown =>
        _rows;

    /// <summary>
    /// Only rows shown right now count, and placeholders never do. A selected key that sits inside
    /// a closed branch therefore gives null here, and so does an unknown key.
    /// </summary>
    private Row? Current =>
        Selected is { } selected
            ? _rows.FirstOrDefault(
                row => row.Item is { Placeholder: false } item
                    && item.Key == selected)
            : null;

    private string? ActiveId =>
        Current?.Id;

    /// <summary>
    /// E vai para a arvore, para de la se mover com o teclado.
    /// </summary>
    public Task FocusAsync() =>
        _tree.FocusAsync().AsTask();

    /// <summary>
    /// E deixa o primeiro do que e para escolher selecionado e para na
    /// arvore.
    /// </summary>
    public async Task SelectFirstAsync()
    {
        // This picks the first visible row that is not a placeholder. If there is none, nothing is
        // selected, but focus still moves to the tree.
        if (_rows.FirstOrDefault(row => !row.Item.Placeholder) is { } first)
            await SelectAsync(first.Item.Key);

        await FocusAsync();
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not { } module)
            return;

        try
        {
            // The script lets go of the element before the module reference is disposed. If the
            // circuit is already gone, both calls throw JSDisconnectedException, and there is
            // nothing left to clean up.
            await module.InvokeVoidAsync("release", _tree);
            await module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    protected override void OnParametersSet()
    {
        List<Row> rows = [];

        // Walk goes into a branch only when it is open, so _rows holds just the visible rows, in
        // the order they are drawn. Keyboard movement and reveal depend on that order.
        Walk(Rows?.Items ?? Items, 1, null);

        _rows = rows;

        void Walk(IReadOnlyList<TreeItem> items, int level, Row? parent)
        {
            foreach (var item in items)
            {
                // The row id is the tree id joined to the key. aria-activedescendant and the
                // script's reveal both look rows up by this id, so it has to stay the same from
                // one render to the next.
                var row = new Row(item, level, parent, TheId + "-" + ElementName.Of(item.Key));

                rows.Add(row);

                if (item.Children is { } children && IsOpen(item))
                    Walk(children, level + 1, row);
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await Script.InvokeAsync<IJSObjectReference>(
                "import", TheModule);

            await _module.InvokeVoidAsync(
                "keep", _tree, Keys.IsMac);
        }

        var active = ActiveId;

        // The script is asked to scroll only when the active row changes, not on every render.
        if (active == _revealed)
            return;

        // The first render can have a selection before the module has loaded. Returning here
        // leaves _revealed unchanged, so the row is still revealed once the module is loaded.
        if (_module is not { } module)
            return;

        // _revealed is set before the await, so a render that runs during the call does not ask
        // for the same reveal again.
        _revealed = active;

        if (active is not null)
            await module.InvokeVoidAsync(
                "reveal", _tree, active);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", TheId);
        builder.AddAttribute(2, "class", "tree");
        builder.AddAttribute(3, "role", "tree");
        builder.AddAttribute(4, "tabindex", "0");
        builder.AddAttribute(5, "aria-label", Label);
        builder.AddAttribute(6, "aria-activedescendant", ActiveId);
        // Find is marked on the element only when the host listens for it, so the script can leave
        // the browser's own find alone otherwise.
        builder.AddAttribute(7, "data-find", OnFind.HasDelegate ? "true" : null);
        builder.AddAttribute(8, "onkeydown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        builder.AddAttribute(9, "oncontextmenu",
            EventCallback.Factory.Create<MouseEventArgs>(this, AskTheMenuOfTheTreeAsync));
        // This stops the browser's own menu from opening over the tree.
        builder.AddEventPreventDefaultAttribute(10, "oncontextmenu", true);
        builder.AddElementReferenceCapture(11, reference => _tree = reference);

        foreach (var row in Shown)
        {
            //-
            // O que separa vem antes do item, numa linha a parte com a sua
            // propria chave.
            if (row.Item.SeparatorBefore)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tree-separator");
                builder.AddAttribute(14, "role", "none");
                // The separator is keyed by a Separator record, not the plain key string, so it
                // cannot clash with the key of the item that follows it.
                builder.SetKey(new Separator(row.Item.Key));
                builder.CloseElement();
            }

            string? title = row.Item.Title;

            //-
            // Com titulo, o item vai dentro do balao, que lhe da o
            // aria-describedby.
            if (title is not null)
            {
                builder.OpenComponent<Tooltip>(15);
                builder.AddComponentParameter(16, "Text", title);
                builder.AddComponentParameter(17, "ChildContent",
                    (RenderFragment<TooltipTarget>)(target => TreeNode(row, target.DescribedBy)));
                // The key is set on the tooltip wrapper, so each item keeps its tooltip instance
                // while the rows move around.
                builder.SetKey(row.Item.Key);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(18, TreeNode(row, null));
            }
        }

        builder.CloseElement();
    }

    private RenderFragment TreeNode(Row row, string? describedBy) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", row.Id);
        builder.AddAttribute(2, "role", "treeitem");
        builder.AddAttribute(3, "class", ClassesOf(row));
        builder.AddAttribute(4, "style", IndentOf(row));
        builder.AddAttribute(5, "aria-level", row.Level);
        // Leaves get no aria-expanded at all, not "false".
        builder.AddAttribute(6, "aria-expanded",
            Said(IsBranch(row.Item) ? IsOpen(row.Item) : null));
        builder.AddAttribute(7, "aria-selected",
            Said(row.Item is { Placeholder: false } ? row.Item.Key == Selected : null));
        builder.AddAttribute(8, "aria-disabled", row.Item.Placeholder ? "true" : null);
        builder.AddAttribute(9, "aria-busy", row.Item.Loading ? "true" : null);
        builder.AddAttribute(10, "aria-describedby", describedBy);
        builder.AddAttribute(11, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickAsync(row)));
        builder.AddAttribute(12, "ondblclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => DoubleClickAsync(row)));
        builder.AddAttribute(13, "oncontextmenu",
            EventCallback.Factory.Create<MouseEventArgs>(this, pressed => RightPressAsync(row, pressed)));
        builder.AddEventPreventDefaultAttribute(14, "oncontextmenu", true);
        // Stopping propagation keeps the tree-level handler from firing a second menu request,
        // with a null key, after the item's own request.
        builder.AddEventStopPropagationAttribute(15, "oncontextmenu", true);
        builder.SetKey(row.Item.Key);

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "tree-node-chevron");
        builder.AddAttribute(18, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChevronAsync(row)));
        // A chevron click only opens or closes the branch. Without this stop, the row's click
        // would also select it.
        builder.AddEventStopPropagationAttribute(19, "onclick", true);

        if (IsBranch(row.Item))
        {
            builder.OpenComponent<Icon>(20);
            builder.AddComponentParameter(21, "Name",
                IsOpen(row.Item) ? "general/chevronDown" : "general/chevronRight");
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.AddMarkupContent(22, "\n        ");

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "tree-node-content");

        if (row.Item.Loading)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "tree-node-icon");
            builder.OpenComponent<Loader>(27);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (row.Item.Icon is { } icon)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "tree-node-icon");
            builder.OpenComponent<Icon>(30);
            builder.AddComponentParameter(31, "Name", icon);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Marked(row.Item) is var (before, match, after))
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "tree-node-label");
            builder.AddContent(34, before);
            builder.OpenElement(35, "mark");
            builder.AddAttribute(36, "class", "tree-node-match");
            builder.AddContent(37, match);
            builder.CloseElement();
            builder.AddContent(38, after);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "tree-node-label");
            builder.AddContent(41, row.Item.Label);
            builder.CloseElement();
        }

        if (row.Item.Hint is { } hint)
        {
            builder.OpenElement(42, "span");
            builder.AddMultipleAttributes(43, row.Item.HintAttributes!);
            builder.AddAttribute(43, "class", "tree-node-hint");
            builder.OpenComponent<Hint>(44);
            builder.AddComponentParameter(45, "Text", hint);
            builder.AddComponentParameter(46, "Lines", 1);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        if (row.Item.Share is { } share)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "tree-node-share");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "tree-node-share-track");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "tree-node-share-fill");
            builder.AddAttribute(54, "style", Filled(share));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    private bool IsOpen(TreeItem item) =>
        IsBranch(item) && Open?.Contains(item.Key) == true;

    /// <summary>The open branches, from <see cref="Rows"/> when it is given.</summary>
    private IReadOnlySet<string>? Open => Rows?.Expanded ?? Expanded;

    private Task SelectAsync(string key)
    {
        // Nothing is raised when the key is already selected.
        if (key != Selected)
            return SelectedChanged.InvokeAsync(key);

        return Task.CompletedTask;
    }

    private async Task ToggleAsync(TreeItem item)
    {
        // The set is copied with ordinal comparison, and a new set is sent each time, so the host
        // never gets back the instance it passed in.
        HashSet<string> expanded = new(
            Open ?? Enumerable.Empty<string>(), StringComparer.Ordinal);

        // If Remove fails, the branch was closed, so it is opened. If Remove succeeds, the branch
        // is being closed.
        if (!expanded.Remove(item.Key))
        {
            expanded.Add(item.Key);
        }
        else if (Selected is { } selected && Holds(item, selected))
        {
            //-
            // Ao fechar o ramo que tem a seleccao, a seleccao passa para o
            // ramo, para nao ficar escondida.

            await SelectAsync(item.Key);
        }

        // This is raised after any selection move, so the host has the new selection when it
        // closes the branch.
        await ExpandedChanged.InvokeAsync(expanded);
    }

    private async Task PressAsync(KeyboardEventArgs pressed)
    {
        // Keys pressed with Alt are left entirely to the browser.
        if (pressed.AltKey)
            return;

        if (OnFind.HasDelegate && Keys.Finds(pressed))
        {
            await OnFind.InvokeAsync();
            return;
        }

        var current = Current;

        // The menu key works with no selection as well. The popup then sits beside the tree
        // itself, and the key is null.
        if (Keys.OpensTheMenu(pressed))
        {
            await OnMenu.InvokeAsync(new()
            {
                Key = current?.Item.Key,
                Origin = PopupOrigin.Beside(current?.Id ?? TheId)
            });

            return;
        }

        if (current is not null && Keys.Deletes(pressed))
        {
            await OnRemove.InvokeAsync(current.Item.Key);
            return;
        }

        // Find, menu and delete have already been handled above. Any other Ctrl or Meta key is
        // left alone.
        if (pressed.CtrlKey || pressed.MetaKey)
            return;

        Row[] shown =
            [.. _rows.Where(row => row.Item is { Placeholder: false })];

        // With no selection, or with a selection hidden in a closed branch, at is -1, and up or
        // down both land on the first row. With 5 rows and at = 4, ArrowDown stays at index 4.
        int at = current is null
            ? -1
            : Array.IndexOf(shown, current);

        switch (pressed.Key)
        {
            case "ArrowDown" when shown.Length > 0:
                await SelectAsync(shown[at < 0
                    ? 0
                    : Math.Min(at + 1, shown.Length - 1)].Item.Key);
                break;

            case "ArrowUp" when shown.Length > 0:
                await SelectAsync(shown[at < 0
                    ? 0
                    : Math.Max(at - 1, 0)].Item.Key);
                break;

            case "Home" when shown.Length > 0:
                await SelectAsync(shown[0].Item.Key);
                break;

            case "End" when shown.Length > 0:
                await SelectAsync(shown[^1].Item.Key);
                break;

            // Placeholders never reach here, because Current leaves them out. An empty child list
            // still opens the branch. Once the branch is open, focus moves to its first child that
            // is not a placeholder, if there is one.
            case "ArrowRight" when current?.Item is { Children: { } children }:
                if (!IsOpen(current.Item))
                {
                    await ToggleAsync(current.Item);
                }
                else if (children.FirstOrDefault(child => !child.Placeholder)
                             is { } first)
                {
                    await SelectAsync(first.Key);
                }

                break;

            // Left first closes an open branch. Only a row that is already closed, or is a leaf,
            // moves up to its parent.
            case "ArrowLeft" when current is not null:
                if (IsOpen(current.Item))
                    await ToggleAsync(current.Item);
                else if (current.Parent is { } parent)
                    await SelectAsync(parent.Item.Key);

                break;

            case "Enter" when current is not null:
                // Only a null child list means a leaf. An empty list is a branch and gets toggled.
                if (current.Item.Children is null)
                    await OnActivate.InvokeAsync(current.Item.Key);
                else
                    await ToggleAsync(current.Item);

                break;

            // Shift+F2 is not treated as rename.
            case "F2" when current is not null && !pressed.ShiftKey:
                await OnRename.InvokeAsync(current.Item.Key);
                break;
        }
    }

    private async Task ClickAsync(Row row)
    {
        if (row.Item.Placeholder)
            return;

        await SelectAsync(row.Item.Key);

        if (ActivatesOnClick && row.Item.Children is null)
            await OnActivate.InvokeAsync(row.Item.Key);
    }

    private Task ChevronAsync(Row row) =>
        IsBranch(row.Item) ? ToggleAsync(row.Item) : Task.CompletedTask;

    /// <summary>
    /// A double click on a placeholder does nothing.
    /// </summary>
    private Task DoubleClickAsync(Row row) =>
        row.Item is { Placeholder: false, Children: null }
            ? OnActivate.InvokeAsync(row.Item.Key)
            : row.Item is { Placeholder: false, Children: not null }
                ? ToggleAsync(row.Item)
                : Task.CompletedTask;

    private async Task RightPressAsync(Row row, MouseEventArgs pressed)
    {
        if (row.Item.Placeholder)
            //-
            // Um item de espera nao tem menu: nao ha nada ali para
            // escolher.
            return;

        // The row is selected before the menu is asked for, so the host sees the menu's target as
        // the current selection.
        await SelectAsync(row.Item.Key);

        await OnMenu.InvokeAsync(new()
        {
            Key = row.Item.Key,
            Origin = PopupOrigin.At(pressed.ClientX, pressed.ClientY)
        });
    }

    private Task AskTheMenuOfTheTreeAsync(MouseEventArgs pressed) =>
        OnMenu.InvokeAsync(new()
        {
            Key = null,
            Origin = PopupOrigin.At(pressed.ClientX, pressed.ClientY)
        });

    /// <summary>
    /// E se o item e um ramo: tem filhos e nao e de espera.
    /// </summary>
    private static bool IsBranch(TreeItem? item) =>
        item is { Children: not null, Placeholder: false };

    /// <summary>
    /// Placeholder styling wins over selected styling.
    /// </summary>
    private string ClassesOf(Row row) =>
        row.Item.Placeholder
            ? "tree-node tree-node-placeholder"
            : row.Item.Key == Selected
                ? "tree-node tree-node-selected" + (row.Item.Muted ? " tree-node-muted" : null)
                : "tree-node" + (row.Item.Muted ? " tree-node-muted" : null);

    /// <summary>
    /// E a indentacao do nivel em que esta, dada ao CSS em variaveis.
    /// </summary>
    private static string IndentOf(Row row) =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"--tree-node-first: {(row.Level > 1 ? 1 : 0)}; --tree-node-past: {Math.Max(row.Level - 2, 0)}");

    /// <summary>
    /// E o pedaco onde cai a procura de um item, ou nada quando nao ha
    /// nenhuma.
    /// </summary>
    private static (string Before, string Match, string After)? Marked(
        TreeItem item)
    {
        if (item.Highlight is not { } span)
            return null;

        string label = item.Label;
        // Index values may count from the end. For "report" with ^3..^0, start is 3 and end is 6,
        // which gives "rep", "ort" and "".
        int start = span.Start.GetOffset(label.Length);
        int end = span.End.GetOffset(label.Length);

        // An empty span or one out of range gives null, and the plain label is shown instead.
        return start >= 0 && end <= label.Length && end > start
            ? (label[..start], label[start..end], label[end..])
            : null;
    }

    /// <summary>
    /// E a largura do enchimento de uma barrinha, pela parte que lhe cabe.
    /// </summary>
    private static string Filled(double share) =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"width: {Math.Clamp(share, 0, 1) * 100:0.###}%");

    /// <summary>
    /// null means the attribute is left out, not set to "false".
    /// </summary>
    private static string? Said(bool? value) =>
        value is { } said ? said ? "true" : "false" : null;

    /// <summary>
    /// This searches every depth, including branches that are closed, and does not count the branch
    /// itself.
    /// </summary>
    private static bool Holds(TreeItem branch, string key) =>
        branch.Children?.Any(
            child => child.Key == key || Holds(child, key)) == true;

    /// <summary>
    /// E um item ja posto no seu sitio, com o nivel, o pai e o id da linha.
    /// </summary>
    private sealed record Row(
        TreeItem Item,
        int Level,
        Row? Parent,
        string Id);

    //-
    // E a chave da linha que so separa, tirada da chave do item que vem a
    // seguir.
    private sealed record Separator(string Key);
}
