namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

/// <summary>
/// The groups of open tabs and how they are arranged — one group on its own, or two side by side or
/// one above the other.
///
/// <para>Everything is rendered — every tab of every group, keeping the one not selected out of
/// sight — so a tab keeps exactly what it had typed between one switch and the next. Dividing a
/// group, dragging a tab onto another and pulling one into a group of its own are all here.</para>
/// </summary>
public sealed class EditorArea<TTab> : ComponentBase, IAsyncDisposable where TTab : class, IEditorTab
{
	internal const string TheModule = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Editor/EditorArea.razor.js";


	/// <summary>
	/// The style variable that holds how much of the area a split's first group takes. The splitter
	/// sets it while it is dragged.
	/// </summary>
	const string GroupSize = "--editor-group-size";


	/// <summary>
	/// A drag's targets — a group's strip, a group as a whole, or the side of a group a new group
	/// would be split off to. The page module decides which is which from where the pointer is.
	/// </summary>
	const string TabsZone = "tabs", GroupZone = "group", RightZone = "right", DownZone = "down";


	/// <summary>
	/// What the area is taken to measure until the splitter has measured it.
	/// </summary>
	const int UnmeasuredWidth = 1200, UnmeasuredHeight = 700;


	/// <summary>
	/// The attribute that the component's own styles are scoped to.
	/// </summary>
	const string Scope = "b-gznjdoilhs";


	/// <summary>
	/// Counts the areas made, so each gets an id of its own on the page.
	/// </summary>
	static int _areas;


	readonly string _id = string.Create(CultureInfo.InvariantCulture, $"editor-area-{Interlocked.Increment(ref _areas)}");

	readonly Dictionary<int, EditorTabs> _tabs = new();


	/// <summary>
	/// The workspace being drawn — it is listened to, so the area is drawn again whenever it changes.
	/// </summary>
	[Parameter, EditorRequired] public required EditorWorkspace<TTab> Workspace { get; set; }


	/// <summary>
	/// Draws the panel of a tab.
	/// </summary>
	[Parameter, EditorRequired] public required RenderFragment<EditorPanel<TTab>> Panel { get; set; }


	/// <summary>
	/// Raised when a close leaves the workspace without any tab.
	/// </summary>
	[Parameter] public EventCallback OnEmptied { get; set; }


	/// <summary>
	/// Asked before tabs are closed; true closes them, anything else leaves the workspace as it was.
	/// </summary>
	[Parameter] public Func<IReadOnlyList<TTab>, Task<bool>>? CanClose { get; set; }


	/// <summary>
	/// Whether a click with the middle button on a tab closes it.
	/// </summary>
	[Parameter] public bool CloseOnMiddleButton { get; set; }


	/// <summary>
	/// What is drawn before a tab's label — in place of the tab's own icon.
	/// </summary>
	[Parameter] public Func<TTab, RenderFragment>? Before { get; set; }


	[Inject] IJSRuntime Script { get; set; } = null!;

	[Inject] Keyboard Keys { get; set; } = null!;

	[Inject] IStringLocalizerFactory Localizers { get; set; } = null!;

	IStringLocalizer Text { get; set; } = null!;

	EditorWorkspace<TTab>? _listened;

	ElementReference _element;

	IJSObjectReference? _module;

	DotNetObjectReference<EditorArea<TTab>>? _self;

	Drag? _drag;

	int? _length, _focusOn;

	string? _announced;

	bool _asking, _disposed;


	string OrientationClass => Workspace.Orientation == EditorSplitOrientation.Right ? "editor-area-vertical" : "editor-area-horizontal";


	/// <summary>
	/// How far the area reaches along the split's axis — as the splitter measured it, or as the area
	/// is assumed to be until then.
	/// </summary>
	int Length =>
		_length ?? (Workspace.Orientation == EditorSplitOrientation.Right ? UnmeasuredWidth : UnmeasuredHeight);


	/// <summary>
	/// The divider is kept between 20% and 80% of the area and starts at half. With the unmeasured
	/// width of 1200 that is 240, 960 and 600 pixels.
	/// </summary>
	SplitterLimits Limits => new()
	{
		Minimum = Pixels(0.2),
		Maximum = Pixels(0.8),
		Default = Pixels(0.5)
	};


	/// <summary>
	/// The first group's share of the area, as a percentage in the variable the splitter sets.
	/// </summary>
	string FirstGroupStyle =>
		string.Create(CultureInfo.InvariantCulture, $"{GroupSize}: {Math.Round(Workspace.SplitFraction * 100d, 2)}%");


	/// <summary>
	/// Moves the focus to the selected tab of the focused group with the next drawing.
	/// </summary>
	public void FocusTheSelectedTab()
	{
		_focusOn = Workspace.Focused.Id;

		StateHasChanged();
	}


	/// <summary>
	/// Dragged over a tab or a target — where it is now, named the way the placing wants it.
	/// </summary>
	[JSInvokable]
	public Task DragOverAsync(int fromGroup, int fromIndex, string zone, int index)
	{
		// The first call of a drag names where it was taken from; later calls keep that source and
		// only change the zone and index. An index out of range drops the call, so no drag begins.
		if (_drag is null)
		{
			if (fromGroup < 0 || fromGroup >= Workspace.Groups.Count) return Task.CompletedTask;

			var group = Workspace.Groups[fromGroup];

			if (fromIndex < 0 || fromIndex >= group.Tabs.Count) return Task.CompletedTask;

			_drag = new()
			{
				Group = group.Id,
				Key = group.Tabs[fromIndex].Key
			};
		}

		// The source is fixed by the group's id and the tab's key rather than by positions, so it
		// still holds if the groups or tabs shift during the drag.
		_drag = _drag with { Zone = zone , Index = index };

		StateHasChanged();

		return Task.CompletedTask;
	}


	/// <summary>
	/// Dropped where it is being dragged over now — the tab is moved, or split off, as the target
	/// says.
	/// </summary>
	[JSInvokable]
	public Task DropAsync()
	{
		var drag = _drag;

		if (drag is null) return Task.CompletedTask;

		// The drag is cleared before anything moves, so a second drop arriving in between finds
		// nothing to do.
		_drag = null;

		var at = IndexOfGroup(drag.Group);

		if (at < 0)
		{
			// Something happened in between — where it was taken from is no longer there to be drawn.
			StateHasChanged();

			return Task.CompletedTask;
		}

		// The source group is focused first, because the workspace's moves and splits act on the
		// tab in the focused group.
		Workspace.Focus(at);

		// A zone not among the four, or none at all, moves nothing but still refocuses and
		// redraws.
		switch (drag.Zone)
		{
			case TabsZone:
				Workspace.Move(drag.Key, drag.Index);

				Announce(drag.Key);

				break;

			case GroupZone:
				Workspace.MoveToOtherGroup(drag.Key);

				break;

			case RightZone:
				Workspace.SplitRight(drag.Key);

				break;

			case DownZone:
				Workspace.SplitDown(drag.Key);

				break;
		}

		_focusOn = Workspace.Focused.Id;

		StateHasChanged();

		return Task.CompletedTask;
	}


	/// <summary>
	/// Lets go of the drag without moving anything.
	/// </summary>
	[JSInvokable]
	public void CancelDrag()
	{
		if (_drag is null) return;

		_drag = null;

		StateHasChanged();
	}


	protected sealed override void OnInitialized()
	{
		var type = typeof(EditorArea<>);

		Text = Localizers.Create($"{type.Namespace}.EditorArea", type.Assembly.GetName().Name!);
	}


	protected sealed override void OnParametersSet() => Listen(Workspace);


	protected sealed override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			_self = DotNetObjectReference.Create(this);

			// The page module is imported once, on the first render, since the element it listens
			// to exists only from then on.
			_module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

			if (_module is not null) await _module.InvokeVoidAsync("listen", _element, _self, Keys.IsMac);
		}

		// The focus can only be set once the new drawing is on the page, so it waits for the
		// render after the change. It is cleared first so it is applied once.
		if (_focusOn is { } id)
		{
			_focusOn = null;

			var at = IndexOfGroup(id);

			if (at >= 0)
			{
				Workspace.Focus(at);

				var group = Workspace.Groups[at];

				// The strip is found through the reference captured while drawing, by the group's
				// id.
				if (group.Selected is not null && _tabs.TryGetValue(group.Id, out var tabs)) await tabs.FocusAsync(group.Selected);
			}
		}
	}


	public async ValueTask DisposeAsync()
	{
		_disposed = true;

		// Stops listening to the workspace first, so a change arriving after disposal draws
		// nothing.
		Listen(null);

		if (_module is not null)
		{
			try
			{
				await _module.InvokeVoidAsync("release", _element);

				await _module.DisposeAsync();
			}
			// A connection already gone is nothing to undo.
			catch (JSDisconnectedException) { }
		}

		_self?.Dispose();
	}


	protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "editor-area " + OrientationClass + " " + (_drag is null ? null : "editor-area-dragging"));
		builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CancelOnEscape));
		builder.AddAttribute(3, Scope);
		builder.AddElementReferenceCapture(4, element => _element = element);

		for (var each = 0; each < Workspace.Groups.Count; each++)
		{
			// Copied so each handler built in this pass keeps the index of its own group, not the
			// loop's final value.
			var at = each;
			var group = Workspace.Groups[at];
			// Only the first group of a split is sized by the style variable; the second takes
			// what is left.
			var first = at == 0 && Workspace.IsSplit;

			// The splitter is drawn between the two groups, and only when there is a second one.
			if (at == 1)
			{
				builder.OpenComponent<Splitter>(5);
				builder.AddComponentParameter(6, "Orientation", Workspace.Orientation == EditorSplitOrientation.Right ? SplitterOrientation.Vertical : SplitterOrientation.Horizontal);
				builder.AddComponentParameter(7, "Side", SplitterSide.Start);
				builder.AddComponentParameter(8, "Size", Pixels(Workspace.SplitFraction));
				builder.AddComponentParameter(9, "Limits", Limits);
				builder.AddComponentParameter(10, "Controls", GroupId(Workspace.Groups[0]));
				builder.AddComponentParameter(11, "Variable", GroupSize);
				builder.AddComponentParameter(12, "Label", Text["EditorArea_Resize"].Value);
				builder.AddComponentParameter(13, "OnResize", EventCallback.Factory.Create<int>(this, Resize));
				builder.AddComponentParameter(14, "OnAreaResize", EventCallback.Factory.Create<int>(this, Measure));
				// Keyed by the orientation, so switching between side by side and stacked makes a
				// new splitter instead of reusing the old one's state.
				builder.SetKey(Workspace.Orientation);
				builder.CloseComponent();
			}

			builder.OpenElement(15, "section");
			builder.AddAttribute(16, "id", GroupId(group));
			builder.AddAttribute(17, "class", "editor-area-group " + (first ? "editor-area-group-first" : null));
			builder.AddAttribute(18, "style", first ? FirstGroupStyle : null);
			builder.AddAttribute(19, "data-group", at);
			builder.AddAttribute(20, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => FocusGroup(at)));
			builder.AddAttribute(21, Scope);
			// Keyed by the group's id, so a group keeps its elements, and with them each panel's
			// contents, when groups are added or removed.
			builder.SetKey(group.Id);

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "editor-area-row");
			builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, MoveByTheKeys));
			builder.AddAttribute(25, Scope);

			builder.OpenComponent<EditorTabs>(26);
			builder.AddComponentParameter(27, "Id", TabsId(group));
			builder.AddComponentParameter(28, "Label", Text["EditorArea_Tabs"].Value);
			builder.AddComponentParameter(29, "Tabs", ItemsOf(group));
			builder.AddComponentParameter(30, "Selected", group.Selected);
			builder.AddComponentParameter(31, "Focused", at == Workspace.FocusedGroup);
			builder.AddComponentParameter(32, "CanMove", Workspace.IsSplit);
			builder.AddComponentParameter(33, "CloseOnMiddleButton", CloseOnMiddleButton);
			builder.AddComponentParameter(34, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => Select(at, key)));
			builder.AddComponentParameter(35, "OnClose", EventCallback.Factory.Create<string>(this, key => CloseAsync(at, key)));
			builder.AddComponentParameter(36, "OnCloseOthers", EventCallback.Factory.Create<string>(this, key => CloseOthersAsync(at, key)));
			builder.AddComponentParameter(37, "OnCloseToTheRight", EventCallback.Factory.Create<string>(this, key => CloseToTheRightAsync(at, key)));
			builder.AddComponentParameter(38, "OnSplitRight", EventCallback.Factory.Create<string>(this, key => Act(at, key, Workspace.SplitRight)));
			builder.AddComponentParameter(39, "OnSplitDown", EventCallback.Factory.Create<string>(this, key => Act(at, key, Workspace.SplitDown)));
			builder.AddComponentParameter(40, "OnMoveToOtherGroup", EventCallback.Factory.Create<string>(this, key => Act(at, key, Workspace.MoveToOtherGroup)));
			builder.AddComponentParameter(41, "OnUnsplit", EventCallback.Factory.Create<string>(this, key => Act(at, key, _ => Workspace.Unsplit())));
			// Replaced on each drawing under the group's id; the entry for a group that has gone
			// stays in the map.
			builder.AddComponentReferenceCapture(42, tabs => _tabs[group.Id] = (EditorTabs)tabs);
			builder.CloseComponent();

			builder.CloseElement();

			builder.OpenElement(44, "div");
			builder.AddAttribute(45, "class", "editor-area-panels");
			builder.AddAttribute(46, Scope);

			// Every tab's panel is drawn and the unselected ones are only hidden, so their
			// contents are kept between switches.
			foreach (var tab in group.Tabs)
			{
				var hidden = tab.Key != group.Selected;
				var panel = PanelId(group, tab.Key);

				builder.OpenElement(47, "div");
				builder.AddAttribute(48, "id", panel);
				builder.AddAttribute(49, "class", "editor-area-panel");
				builder.AddAttribute(50, "role", "tabpanel");
				builder.AddAttribute(51, "aria-labelledby", TabId(group, tab.Key));
				builder.AddAttribute(52, "hidden", hidden);
				builder.AddAttribute(53, Scope);
				// Keyed by the tab's key, so a reordered tab keeps its panel instead of its
				// content being handed to another.
				builder.SetKey(tab.Key);
				builder.AddContent(54, Panel(new EditorPanel<TTab>
				{
					Tab = tab,
					Group = group.Id,
					Id = panel,
					Hidden = hidden
				}));
				builder.CloseElement();
			}

			var drop = DropOver(group);

			if (drop is not null)
			{
				builder.OpenElement(55, "div");
				builder.AddAttribute(56, "class", drop);
				builder.AddAttribute(57, Scope);
				builder.CloseElement();
			}

			builder.CloseElement();

			builder.CloseElement();
		}

		builder.OpenElement(58, "div");
		builder.AddAttribute(59, "class", "editor-area-announcement visually-hidden");
		builder.AddAttribute(60, "role", "status");
		builder.AddAttribute(61, "aria-live", "polite");
		builder.AddAttribute(62, Scope);
		builder.AddContent(63, _announced);
		builder.CloseElement();

		builder.CloseElement();
	}


	void Listen(EditorWorkspace<TTab>? workspace)
	{
		// Listening again to the same workspace would subscribe its handler twice.
		if (workspace == _listened) return;

		if (_listened is not null) _listened.Changed -= DrawAgain;

		_listened = workspace;

		if (workspace is not null) workspace.Changed += DrawAgain;
	}


	/// <summary>
	/// The workspace may change off the renderer's thread, so the redraw goes through InvokeAsync;
	/// the task is not awaited.
	/// </summary>
	void DrawAgain(object? sender, EventArgs changed) => _ = InvokeAsync(StateHasChanged);


	/// <summary>
	/// How many pixels along the area a share of it asks.
	/// </summary>
	int Pixels(double share) => (int)Math.Round(share * Length, MidpointRounding.AwayFromZero);


	int IndexOfGroup(int id)
	{
		for (var at = 0; at < Workspace.Groups.Count; at++)
			if (Workspace.Groups[at].Id == id)
				return at;

		return -1;
	}


	string GroupId(EditorWorkspaceGroup<TTab> group) => string.Create(CultureInfo.InvariantCulture, $"{_id}-group-{group.Id}");


	string TabsId(EditorWorkspaceGroup<TTab> group) => GroupId(group) + "-tabs";


	string PanelId(EditorWorkspaceGroup<TTab> group, string key) => $"{GroupId(group)}-panel-{ElementName.Of(key)}";


	string TabId(EditorWorkspaceGroup<TTab> group, string key) => $"{TabsId(group)}-{ElementName.Of(key)}";


	/// <summary>
	/// The tabs of the group as the strip draws them — in their own order, with the one being dragged
	/// along the strip moved to where it is over.
	/// </summary>
	IReadOnlyList<EditorTabItem> ItemsOf(EditorWorkspaceGroup<TTab> group)
	{
		var tabs = group.Tabs.ToList();

		// Only a drag along this same group's strip reorders its preview; drags into other zones
		// or from another group leave the drawn order as the workspace has it.
		if (_drag is { Zone: TabsZone, Group: var id } && id == group.Id)
		{
			var from = group.IndexOf(_drag.Key);

			if (from >= 0)
			{
				var moved = tabs[from];

				tabs.RemoveAt(from);

				// After the removal the list is one shorter, so the index is clamped to the new
				// count; an index past the end puts the tab last, a negative one puts it first.
				tabs.Insert(Math.Clamp(_drag.Index, 0, tabs.Count), moved);
			}
		}

		List<EditorTabItem> items = [];

		items.AddRange(tabs.Select(tab => Item(group, tab)));

		return items;
	}


	EditorTabItem Item(EditorWorkspaceGroup<TTab> group, TTab tab)
	{
		var name = tab.Name;

		// The title is only shown on hover when it says more than the name.
		return new EditorTabItem
		{
			Key = tab.Key,
			Label = name,
			Title = name == tab.Title ? null : tab.Title,
			Before = Before?.Invoke(tab) ?? (tab.Icon is { } icon ? Glyph(icon) : null),
			Controls = PanelId(group, tab.Key),
			Modified = tab.Modified
		};
	}


	string? DropOver(EditorWorkspaceGroup<TTab> group) => _drag switch
	{
		{ Zone: GroupZone } drag when drag.Group != group.Id => "editor-area-drop",

		{ Zone: RightZone } drag when drag.Group == group.Id => "editor-area-drop editor-area-drop-right",

		{ Zone: DownZone } drag when drag.Group == group.Id => "editor-area-drop editor-area-drop-down",

		_ => null
	};


	void FocusGroup(int at) => Workspace.Focus(at);


	/// <summary>
	/// Opens the tab in the group it is drawn in, unless it is already the selected one there.
	/// </summary>
	void Select(int at, string key)
	{
		Workspace.Focus(at);

		// Choosing the tab that is already selected does nothing.
		if (Workspace.Focused.SelectedTab?.Key == key) return;

		var group = Workspace.Focused;
		var index = group.IndexOf(key);

		if (index >= 0) Workspace.Open(group.Tabs[index]);
	}


	/// <summary>
	/// Takes an action about a tab in the group it is drawn in, and puts the focus back on the
	/// focused group with the next drawing.
	/// </summary>
	void Act(int at, string key, Action<string> act)
	{
		Workspace.Focus(at);

		act(key);

		// The action may have moved the focus to another group, so the group focused after it is
		// the one read here.
		_focusOn = Workspace.Focused.Id;
	}


	/// <summary>
	/// Closes the tab — and tells the page once no tab is left anywhere.
	/// </summary>
	async Task CloseAsync(int at, string key)
	{
		// With no question to ask the tab closes at once; otherwise a refusal or an overlapping
		// question ends here and OnEmptied is not raised.
		if (CanClose is null) Act(at, key, Workspace.Close);
		else if (!await AskAndCloseAsync(at, key, Closing.Tab)) return;

		if (Workspace.IsEmpty)
		{
			// No tab is left to take the focus.
			_focusOn = null;

			await OnEmptied.InvokeAsync();
		}
	}


	/// <summary>
	/// Closes every other tab of its group.
	/// </summary>
	Task CloseOthersAsync(int at, string key)
	{
		if (CanClose is not null) return AskAndCloseAsync(at, key, Closing.Others);

		Act(at, key, Workspace.CloseOthers);

		return Task.CompletedTask;
	}


	/// <summary>
	/// Closes every tab of its group drawn to its right.
	/// </summary>
	Task CloseToTheRightAsync(int at, string key)
	{
		if (CanClose is not null) return AskAndCloseAsync(at, key, Closing.ToTheRight);

		Act(at, key, Workspace.CloseToTheRight);

		return Task.CompletedTask;
	}


	/// <summary>
	/// Asks the page before closing the tabs an action names, and closes those still open once it has
	/// said they may go. Returns whether they were closed.
	/// </summary>
	async Task<bool> AskAndCloseAsync(int at, string key, Closing closing)
	{
		// Only one question is open at a time; a close asked for while one is pending is refused
		// and reports false.
		if (_asking || CanClose is not { } ask || at < 0 || at >= Workspace.Groups.Count) return false;

		var group = Workspace.Groups[at];
		var index = group.IndexOf(key);

		if (index < 0) return false;

		IReadOnlyList<TTab> asked = closing switch
		{
			Closing.Others => group.Tabs.Where((_, each) => each != index).ToList(),

			Closing.ToTheRight => group.Tabs.Skip(index + 1).ToList(),

			_ => [group.Tabs[index]]
		};

		if (asked.Count == 0) return false;

		bool closed;

		_asking = true;

		try
		{
			closed = await ask(asked);
		}
		finally
		{
			_asking = false;
		}

		// The page may take long to answer; the area may be gone, or the group closed, by then,
		// and nothing is closed in that case.
		if (!closed || _disposed || IndexOfGroup(group.Id) < 0) return false;

		// Taken before closing, since the group's selection changes as its tabs are closed.
		var selected = asked.Any(tab => tab.Key == group.Selected);

		// Each close may remove the group once its last tab goes, so the group is looked up again
		// each time and the loop stops once it has gone. A tab already closed while the question
		// was open is skipped.
		foreach (var tab in asked)
		{
			// Positions can shift as the workspace changes, so the group is found again by its id
			// on each pass.
			var focus = IndexOfGroup(group.Id);

			if (focus < 0) break;

			if (group.IndexOf(tab.Key) >= 0)
			{
				Workspace.Focus(focus);
				Workspace.Close(tab.Key);
			}
		}

		// The tab the action was about is selected again — always after closing the others, and after
		// closing those to its right only when the selection was among them.
		if (closing != Closing.Tab && (closing == Closing.Others || selected))
		{
			var focus = IndexOfGroup(group.Id);
			var found = focus >= 0 ? group.IndexOf(key) : -1;

			if (found >= 0)
			{
				Workspace.Focus(focus);
				Workspace.Open(group.Tabs[found]);
			}
		}

		_focusOn = Workspace.Focused.Id;

		return true;
	}


	/// <summary>
	/// Lets go of a drag when Escape is pressed.
	/// </summary>
	void CancelOnEscape(KeyboardEventArgs pressed)
	{
		if (pressed.Key == "Escape") CancelDrag();
	}


	/// <summary>
	/// Moves the selected tab of the focused group along the strip by the keys pressed.
	/// </summary>
	void MoveByTheKeys(KeyboardEventArgs pressed)
	{
		var step = Keys.TabMoveStep(pressed);

		var group = Workspace.Focused;

		if (step == 0 || group.Selected is not { } key) return;

		// The step comes from the keys; a move that would go past either end of the strip is
		// ignored.
		var to = group.IndexOf(key) + step;

		if (to < 0 || to >= group.Tabs.Count) return;

		Workspace.Move(key, to);

		Announce(key);

		// The strip is drawn again in the new order, so the focus is put back on the selected tab
		// afterwards.
		_focusOn = Workspace.Focused.Id;
	}


	void Announce(string key)
	{
		var group = Workspace.Focused;
		var position = group.IndexOf(key);

		if (position >= 0)
		{
			// The position is counted from one: the third of five tabs is announced as 3 of 5.
			_announced = Text["EditorArea_Moved", group.Tabs[position].Name, position + 1, group.Tabs.Count];
		}
	}


	/// <summary>
	/// Hands the size the splitter was dragged to, as a share of the area, to the workspace.
	/// </summary>
	void Resize(int size) => Workspace.ResizeSplit((double)size / Math.Max(Length, 1));


	/// <summary>
	/// Keeps what the splitter measured the area to be along its axis — never less than 0.
	/// </summary>
	void Measure(int length) => _length = Math.Max(length, 0);


	/// <summary>
	/// The tab's icon, drawn by its name.
	/// </summary>
	static RenderFragment Glyph(string name) => builder =>
	{
		builder.OpenComponent<Icon>(0);
		builder.AddComponentParameter(1, nameof(Icon.Name), name);
		builder.CloseComponent();
	};


	/// <summary>
	/// What a tab being dragged is passing over — and everything a drop asks after: where it was
	/// taken from, and what it is passing over now.
	/// </summary>
	sealed record Drag
	{
		public required int Group { get; init; }

		public required string Key { get; init; }


		/// <summary>
		/// Which of the targets it is now passing over — or over nothing at all.
		/// </summary>
		public string? Zone { get; init; }


		/// <summary>
		/// Where the tab would land along the target strip; it is only used for the tabs zone.
		/// </summary>
		public int Index { get; init; }
	}


	/// <summary>
	/// Which of a group's tabs a close is about.
	/// </summary>
	enum Closing
	{
		Tab,

		Others,

		ToTheRight,
	}
}
