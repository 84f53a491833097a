using System.Text.Json;

using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Storage;

using ZenvoMex.Application.Layout;

using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Layout;

/// <summary>Serves the layouts a previous version of the application kept, as one where only the arrangement of the window was declared at the outset.</summary>
/// <param name="folder">The folder of the application, next to the settings.</param>
/// <param name="log">Where a layout that cannot be read is reported to.</param>
internal sealed partial class EarlierLayoutFile(IAppDataFolder folder, ILogger<EarlierLayoutFile> log) : IEarlierWindowLayout
{
	public const string FileName = "layout.json";

	private const string Floating = "floating";

	private static readonly string[] ToolWindows = ["resources", "logs", "terminal"];

	private const int UnknownArea = 100_000;

	private IAppDataFolder appDataFolder = folder;

	private ILogger<EarlierLayoutFile> logger = log;

	/// <inheritdoc />
	public async ValueTask<WindowArrangements?> ReadAsync(WindowArrangement declared, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(declared);
		string path = Path.Combine(appDataFolder.Path, FileName);
		if (!File.Exists(path))
		{
			return null;
		}

		try
		{
			// The file is opened shared for writing and deletion, so a running copy of the
			// application that still holds it does not make the read fail.
			await using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.Asynchronous);

			EarlierLayoutsRecord? record = await JsonSerializer.DeserializeAsync(stream, TelnerixLayoutJsonContext.Default.EarlierLayoutsRecord, cancellationToken).ConfigureAwait(false);
			// A file holding only null is treated like any other unreadable file: logged, and no
			// arrangements are returned.
			return ArrangementsOf(record ?? throw new JsonException("The file holds null."), declared, path);
		}
		catch (FileNotFoundException)
		{
			return null;
		}
		catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException or ArgumentException)
		{
			Unreadable(logger, path);
			return null;
		}
	}

	/// <summary>Converts the document, on the side arrangements; a layout of a context that cannot be read among these is set apart, so that it does not withdraw them with it.</summary>
	private WindowArrangements ArrangementsOf(EarlierLayoutsRecord record, WindowArrangement declared, string path)
	{
		// Without a default layout, the two top-level sizes stand for it, but only when the file
		// names no clusters at all; otherwise the file is rejected.
		EarlierLayoutRecord defaultLayout = record switch
		{
			{ Default: { } layout } => layout,
			{ Clusters: null, ResourcesWidth: { } width, LogsHeight: { } height } => new EarlierLayoutRecord
			{
				ResourcesWidth = width,
				LogsHeight = height
			},
			_ => throw new JsonException("The file holds no default layout.")
		};

		Dictionary<string, WindowArrangement> contexts = new(StringComparer.Ordinal);
		foreach (KeyValuePair<string, JsonElement> entry in record.Clusters ?? new Dictionary<string, JsonElement>())
		{
			(string clusterName, JsonElement value) = entry;
			// Each cluster is converted on its own, so one bad cluster is logged and dropped while
			// the default and the other clusters are kept.
			try
			{
				EarlierLayoutRecord cluster = value.Deserialize(TelnerixLayoutJsonContext.Default.EarlierLayoutRecord) ?? throw new JsonException("A context holds no layout.");
				// Cluster names are compared ordinally after scoping; two names with the same
				// scope leave the last one read.
				contexts[TelnerixWindowLayout.ScopeOf(clusterName)] = ArrangementOf(cluster, declared);
			}
			catch (Exception exception) when (exception is JsonException or ArgumentException)
			{
				ContextUnreadable(logger, path);
			}
		}

		return WindowArrangements.Of(ArrangementOf(defaultLayout, declared), contexts);
	}

	/// <summary>Converts a layout, the three tool windows one by one in declaration order, the columns an open increment, laid out from zero, next to the arrangement declared.</summary>
	private static WindowArrangement ArrangementOf(EarlierLayoutRecord record, WindowArrangement declared)
	{
		Dictionary<string, EarlierPositionRecord> positions = PositionsOf(record);

		// Order counters per side start at zero; with resources and logs both on the left, they
		// get orders 0 and 1.
		Dictionary<ToolWindowSide, int> placed = [];
		WindowArrangement arrangement = declared;
		foreach (string window in ToolWindows)
		{
			// A window the layout does not name keeps its declared side but still takes the next
			// order there, so orders on a side stay gapless.
			if (!positions.TryGetValue(window, out EarlierPositionRecord? position))
			{
				ToolWindowSide side = declared.PositionOf(window).Side;
				arrangement = arrangement.MovedTo(window, side, NextOn(placed, side));
				continue;
			}

			arrangement = Placed(arrangement, window, position, placed);
		}

		// Open state always follows the declared arrangement, whatever the file held; columns are
		// applied after it.
		arrangement = OpenAsDeclared(arrangement, declared);
		foreach (KeyValuePair<string, IReadOnlyDictionary<string, int>> kind in record.Columns ?? new Dictionary<string, IReadOnlyDictionary<string, int>>())
		{
			(string view, IReadOnlyDictionary<string, int>? widths) = kind;
			// A view whose widths are null rejects the whole layout, not only that view.
			foreach ((string column, int width) in widths ?? throw new JsonException("A kind of the columns holds no widths."))
			{
				arrangement = arrangement.WithColumnWidth(view, column, width);
			}
		}

		return arrangement;
	}

	/// <summary>The position of each tool window a layout names: from its windows, or else from the resources and the logs, or else from the two sizes alone.</summary>
	private static Dictionary<string, EarlierPositionRecord> PositionsOf(EarlierLayoutRecord record)
	{
		if (record is { Windows: { } windows })
		{
			// Only the three known windows are taken from the map; unknown keys are ignored, and a
			// null position rejects the layout.
			return ToolWindows.Where(windows.ContainsKey).ToDictionary(window => window, window => windows[window] ?? throw new JsonException("A tool window holds no position."), StringComparer.Ordinal);
		}

		if (record is { Resources: { } resources, Logs: { } logs })
		{
			return new Dictionary<string, EarlierPositionRecord>(StringComparer.Ordinal)
			{
				["resources"] = resources,
				["logs"] = logs
			};
		}

		// With no positions, both sizes are required and the resources and logs must be wholly
		// absent; one position alone rejects the layout.
		if (record is not { Resources: null, Logs: null, ResourcesWidth: { } width, LogsHeight: { } height })
		{
			throw new JsonException("A layout holds neither the position of each tool window nor both sizes.");
		}

		return new Dictionary<string, EarlierPositionRecord>(StringComparer.Ordinal)
		{
			["resources"] = new()
			{
				Side = "left",
				Size = width
			},
			["logs"] = new()
			{
				Side = "bottom",
				Size = height
			}
		};
	}

	/// <summary>Places a tool window at its position in a layout, on its side, or on the side it docks on when floating, with its size and, where the layout holds them, its floating bounds.</summary>
	private static WindowArrangement Placed(WindowArrangement arranged, string window, EarlierPositionRecord position, Dictionary<ToolWindowSide, int> placed)
	{
		bool floating = position.Side == Floating;
		// A floating window is placed on the side it docks on, so it has an order there when it is
		// docked again.
		ToolWindowSide side = SideOf(floating ? position.Dock ?? throw new JsonException("A floating tool window names no side to dock on.") : position.Side);
		arranged = arranged.MovedTo(window, side, NextOn(placed, side)).Resized(window, position.Size);
		if (position.Bounds is { } bounds)
		{
			ToolWindowBounds region = new()
			{
				X = bounds.X,
				Y = bounds.Y,
				Width = bounds.Width,
				Height = bounds.Height
			};
			// The area is not stored in the file, so the same large constant is passed for both of
			// its sides.
			arranged = arranged.FloatingAt(window, region, UnknownArea, UnknownArea);
			if (!floating)
			{
				// Bounds of a docked window are kept for when it floats again, then the window is
				// returned to its side.
				arranged = arranged.Docked(window);
			}
		}
		else if (floating)
		{
			// A floating window needs bounds; without them the layout is rejected.
			throw new JsonException("A floating tool window names no place to float at.");
		}

		return arranged;
	}

	/// <summary>Hides and then opens the tool windows of an arrangement as the declared arrangement has them.</summary>
	private static WindowArrangement OpenAsDeclared(WindowArrangement arranged, WindowArrangement declared)
	{
		// All hides run before any opens, across every window.
		foreach (string window in ToolWindows)
		{
			if (!declared.PositionOf(window).IsOpen && arranged.PositionOf(window).IsOpen)
			{
				arranged = arranged.Hidden(window);
			}
		}

		foreach (string window in ToolWindows)
		{
			if (declared.PositionOf(window).IsOpen && !arranged.PositionOf(window).IsOpen)
			{
				arranged = arranged.Opened(window);
			}
		}

		return arranged;
	}

	/// <summary>The order of a tool window on a side of an arrangement as laid out, the one after the last placed on the side.</summary>
	private static int NextOn(Dictionary<ToolWindowSide, int> placed, ToolWindowSide side)
	{
		// A side not placed on yet starts at order zero.
		int next = placed.GetValueOrDefault(side);
		placed[side] = next + 1;
		return next;
	}

	/// <summary>The arrangement side a layout names for it.</summary>
	private static ToolWindowSide SideOf(string name)
	{
		// "floating" is not a side here; it is only accepted through the dock name.
		return name switch
		{
			"left" => ToolWindowSide.Left,
			"right" => ToolWindowSide.Right,
			"bottom" => ToolWindowSide.Bottom,
			_ => throw new JsonException("A tool window stands on none of the sides.")
		};
	}

	[LoggerMessage(
		EventId = 1,
		Level = LogLevel.Warning,
		Message = "The layouts of before at {Path} could not be read; the declared arrangement is used.")]
	private static partial void Unreadable(ILogger log, string path);

	[LoggerMessage(
		EventId = 2,
		Level = LogLevel.Warning,
		Message = "A layout of a context in the layouts of before at {Path} could not be read; it is left out.")]
	private static partial void ContextUnreadable(ILogger log, string path);
}
