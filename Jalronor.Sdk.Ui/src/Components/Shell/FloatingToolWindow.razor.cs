using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// A tool window taken off the shell's dock and floated over the content, moved or resized inside the work area, reporting its bounds after each change.
/// </summary>
/// <remarks>
/// A window that has never been floated has no bounds and behaves exactly like a docked one: it fills the space its slot gives it. Once it has been set adrift it is absolutely placed with those bounds in CSS pixels measured against the area, and gets grips on its edges and corners. Pressing an arrow key with Alt held moves it sixteen pixels, with Shift held as well it resizes from the bottom right corner. Every new placement is kept at least as large as the minimum size, at most nine tenths of the area, with its left side and its header inside the area.
/// </remarks>
public sealed class FloatingToolWindow : ComponentBase, IAsyncDisposable
{
	/// <summary>
	/// With Alt held, one arrow press moves or resizes the window by this many CSS pixels.
	/// </summary>
	public const int Step = 16;
	public const int MinimumWidth = 180;
	public const int MinimumHeight = 120;
	/// <summary>
	/// The window may take at most this percentage of the area along each side. For a 1000 px wide
	/// area that is 900 px, unless the minimum size is larger.
	/// </summary>
	public const int MaximumPercent = 90;
	private const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Shell/FloatingToolWindow.razor.js";
	/// <summary>
	/// This is the header height in pixels. The script gets it in Options, and Inside uses it so
	/// the header can never be pushed below the area's bottom edge.
	/// </summary>
	private const int Header = 41;
	private const string TheShortcuts = "Alt+ArrowLeft Alt+ArrowRight Alt+ArrowUp Alt+ArrowDown Alt+Shift+ArrowLeft Alt+Shift+ArrowRight Alt+Shift+ArrowUp Alt+Shift+ArrowDown";
	private static readonly IReadOnlyList<string> Edges = ["n", "e", "s", "w", "ne", "se", "sw", "nw"];
	private static readonly FloatingToolWindowOptions Options = new()
	{
		MinimumWidth = MinimumWidth,
		MinimumHeight = MinimumHeight,
		MaximumPercent = MaximumPercent,
		Header = Header,
	};

	private ElementReference _element;
	private IJSObjectReference? _module;
	private DotNetObjectReference<FloatingToolWindow>? _self;
	/// <summary>
	/// This stays null until the script first reports a positive size, and until then Inside passes
	/// bounds through without clamping.
	/// </summary>
	private AreaSize? _area;

	/// <summary>Its bounds, or null when it is still docked and has never been dragged.</summary>
	[Parameter] public FloatingBounds? Bounds { get; set; }

	/// <summary>Whether it is hidden.</summary>
	[Parameter] public bool Hidden { get; set; }

	/// <summary>Raised with the new bounds whenever a drag or a resize ends.</summary>
	[Parameter] public EventCallback<FloatingBounds> OnPlace { get; set; }

	/// <summary>Raised with the area's measured size after the first render and whenever it changes, with both sides positive.</summary>
	[Parameter] public EventCallback<AreaSize> OnAreaResize { get; set; }

	/// <summary>What is to be floated, the chrome around it and everything it does included.</summary>
	[Parameter, EditorRequired] public required RenderFragment ChildContent { get; set; }

	[Inject] private IStringLocalizer<FloatingToolWindow> Text { get; set; } = null!;

	[Inject] private IJSRuntime Scripts { get; set; } = null!;

	private string? Class => Bounds is null ? "floating-tool-window-docked" : "floating-tool-window";
	/// <summary>
	/// Only a floating window gets the -1 value, which makes it focusable by script or pointer so
	/// that its keydown handler can receive the Alt shortcuts.
	/// </summary>
	private string? TabIndex => Bounds is null ? null : "-1";
	private string? Description => Bounds is null ? null : Text["FloatingToolWindow_Keys"].Value;
	private string? Shortcuts => Bounds is null ? null : TheShortcuts;

	private string? BoundsStyle
	{
		get
		{
			if (Bounds is not { } bounds) return null;
			// Invariant culture keeps the number formatting free of locale separators, which would
			// break the CSS.
			return string.Create(
				CultureInfo.InvariantCulture,
				$"left: {bounds.X}px; top: {bounds.Y}px; width: {bounds.Width}px; height: {bounds.Height}px");
		}
	}

	/// <summary>Invoked from JavaScript with the window's own CSS position and size.</summary>
	[JSInvokable("Placed")]
	public Task PlacedAsync(int x, int y, int width, int height)
		=> OnPlace.InvokeAsync(Inside(new()
		{
			X = x,
			Y = y,
			Width = width,
			Height = height,
		}));

	/// <summary>Invoked from JavaScript with the area's size, now and again every time it changes.</summary>
	[JSInvokable("AreaMeasured")]
	public Task AreaMeasuredAsync(int width, int height)
	{
		// A zero or negative size, as a collapsed or hidden area would report, is ignored, so the
		// last real size stays in use for clamping.
		if (width <= 0 || height <= 0) return Task.CompletedTask;
		_area = new()
		{
			Width = width,
			Height = height,
		};
		return OnAreaResize.InvokeAsync(_area);
	}

	/// <summary>Detaches the script from the window and releases its handles.</summary>
	public async ValueTask DisposeAsync()
	{
		try
		{
			if (_module is not null)
			{
				// JS interop needs the element reference captured at render, so detach runs before
				// the module is disposed and the script can drop its listeners and the callback
				// handle.
				await _module.InvokeVoidAsync("detach", _element);
				await _module.DisposeAsync();
			}
		}
		catch (JSDisconnectedException) { }
		finally
		{
			// The handle is released even when the circuit has gone, so JavaScript can no longer
			// keep this component alive.
			_self?.Dispose();
		}
	}

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", Class);
		builder.AddAttribute(2, "style", BoundsStyle);
		builder.AddAttribute(3, "hidden", Hidden);
		builder.AddAttribute(4, "tabindex", TabIndex);
		builder.AddAttribute(5, "aria-description", Description);
		builder.AddAttribute(6, "aria-keyshortcuts", Shortcuts);
		builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
		builder.AddElementReferenceCapture(8, element => _element = element);
		builder.AddContent(9, ChildContent);
		// The grips are emitted only while the window floats, and the script reads the data-edge
		// value to know which side is being dragged.
		if (Bounds is not null)
		{
			foreach (var edge in Edges)
			{
				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "class", "floating-tool-window-grip floating-tool-window-grip-" + edge);
				builder.AddAttribute(12, "data-edge", edge);
				builder.AddAttribute(13, "aria-hidden", "true");
				builder.CloseElement();
			}
		}
		builder.CloseElement();
	}

	/// <inheritdoc />
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!firstRender) return;
		_self = DotNetObjectReference.Create(this);
		// Attaching waits until after the first render, because _element is only captured then.
		_module = await Scripts.InvokeAsync<IJSObjectReference>("import", TheModule);
		await _module.InvokeVoidAsync("attach", _element, _self, Options);
	}

	private FloatingBounds Inside(FloatingBounds bounds)
	{
		var area = _area;
		if (area is null) return bounds;
		// Width is limited to 90% of the area but never below the minimum. In a 150 px area both
		// limits are 180, so the width becomes 180 even though it overflows.
		var width = Math.Clamp(bounds.Width, MinimumWidth, Greatest(area.Width, MinimumWidth));
		var height = Math.Clamp(bounds.Height, MinimumHeight, Greatest(area.Height, MinimumHeight));
		return new()
		{
			X = Math.Clamp(bounds.X, 0, Math.Max(area.Width - width, 0)),
			Y = Math.Clamp(bounds.Y, 0, Math.Max(area.Height - Header, 0)),
			Width = width,
			Height = height,
		};
	}

	private static int Greatest(int length, int least) => Math.Max(length * MaximumPercent / 100, least);

	private Task PressAsync(KeyboardEventArgs args)
	{
		if (!args.AltKey || Bounds is not { } now) return Task.CompletedTask;
		var (forward, down) = args.Key switch
		{
			"ArrowRight" => (Step, 0),
			"ArrowLeft" => (-Step, 0),
			"ArrowDown" => (0, Step),
			"ArrowUp" => (0, -Step),
			_ => (0, 0),
		};
		if (forward == 0 && down == 0) return Task.CompletedTask;
		// With Shift, a key grows or shrinks the window from the bottom right while its top left
		// corner stays put. For example, Shift+ArrowLeft on a 300 px wide window makes it 284 px.
		var moved = args.ShiftKey
			? now with
			{
				Width = now.Width + forward,
				Height = now.Height + down,
			}
			: now with
			{
				X = now.X + forward,
				Y = now.Y + down,
			};
		var bounds = Inside(moved);
		// A press that clamping cancels out, such as moving past the left edge, raises no event.
		return bounds == now ? Task.CompletedTask : OnPlace.InvokeAsync(bounds);
	}
}
