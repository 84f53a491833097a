namespace ZenvoMex.Domain.Metrics;

/// <summary>The usage collected since the app started, one series per thing that was measured. Every change
/// counts up a revision, so a caller can ask for what was added since the last time it asked, and each thing's
/// usage can be read back over the window someone asked for.
/// <para>
/// Three tiers: everything at <see cref="SampleInterval"/> for the last <see cref="SamplesSpan"/>, five-minute
/// averages for <see cref="FiveMinutesSpan"/> after that, hourly averages for as long as
/// <see cref="Retention"/>. Only whole windows become an average. Nothing is kept after that, so the memory of
/// a process that may run for a long time stays bounded, and so does the time it takes to fold a scrape in.
/// </para>
/// </summary>
public sealed class UsageHistory
{
  /// <summary>The resolution of the finest tier. A window drawn at this resolution reads the raw samples;
  /// anything coarser is averaged into buckets.</summary>
  public static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(30);

  /// <summary>The bucket length of the middle tier.</summary>
  public static readonly TimeSpan FiveMinutes = TimeSpan.FromMinutes(5);

  /// <summary>The bucket length of the coarsest tier.</summary>
  public static readonly TimeSpan OneHour = TimeSpan.FromHours(1);

  /// <summary>How long the scrapes are remembered raw.</summary>
  public static readonly TimeSpan SamplesSpan = TimeSpan.FromHours(1);

  /// <summary>How long the five-minute averages are remembered.</summary>
  public static readonly TimeSpan FiveMinutesSpan = TimeSpan.FromDays(1);

  /// <summary>How long the hourly averages are remembered.</summary>
  public static readonly TimeSpan Retention = TimeSpan.FromDays(7);

  /// <summary>Every tier of one series, each in time order. When a tier's whole window has passed its span,
  /// it is averaged into one bucket of the next coarser tier. A point sits in exactly one tier.</summary>
  private sealed class Tiers
  {
    public bool IsEmpty =>
      Samples.Count == 0 && FiveMinutes.Count == 0 && Hours.Count == 0;

    public UsagePoint? First =>
      Hours.FirstOrDefault() ?? FiveMinutes.FirstOrDefault() ?? Samples.FirstOrDefault();

    /// <summary>
    /// A sample is always newer than any five-minute bucket, which is newer than any hour, so the
    /// finest non-empty tier holds the latest point; First reads the other way.
    /// </summary>
    public UsagePoint? Last =>
      Samples.LastOrDefault() ?? FiveMinutes.LastOrDefault() ?? Hours.LastOrDefault();
    public List<UsagePoint> Samples { get; } = [];
    public List<UsagePoint> FiveMinutes { get; } = [];
    public List<UsagePoint> Hours { get; } = [];
  }

  private readonly Lock _gate = new();
  private readonly Dictionary<UsageSeriesKey, Tiers> _series = [];

  /// <summary>Every point added after each revision, finest tier only, oldest first. Pruned past
  /// <see cref="SamplesSpan"/>; a caller holding an older revision is told so rather than being handed points
  /// the queue has dropped, and asks in full again. Points only enter the finest tier, so the coarser ones grow
  /// from it during pruning and never appear here.</summary>
  private readonly Queue<(long Revision, UsageSeriesKey Key, UsagePoint Point)> _added = new();

  /// <summary>A history holding the given series, each tier sorted by time. A series with no points at all is
  /// left out.</summary>
  public static UsageHistory Of(IEnumerable<UsageSeries> series)
  {
    ArgumentNullException.ThrowIfNull(series);
    UsageHistory history = new();
    foreach (UsageSeries line in series)
    {
      Tiers kept = new();
      // Each tier is sorted because Roll, Last and Bucketed all assume time order; the input is
      // not trusted to be ordered.
      kept.Hours.AddRange(line.Hours.OrderBy(point => point.At));
      kept.FiveMinutes.AddRange(line.FiveMinutes.OrderBy(point => point.At));
      kept.Samples.AddRange(line.Samples.OrderBy(point => point.At));

      // Keeping only non-empty series preserves the rule that an empty series is never held, which
      // CoverageOf relies on.
      if (!kept.IsEmpty)
      {
        history._series[line.Key] = kept;
      }
    }

    return history;
  }

  /// <summary>Counts up, by one, on every point added; zero while nothing has been added. Read under the same
  /// lock <see cref="Add"/> writes it with.</summary>
  private long _revision;

  /// <inheritdoc cref="_revision"/>
  public long Revision
  {
    get
    {
      using var gate = _gate.EnterScope();
      return _revision;
    }
  }

  /// <summary>Everything added after <paramref name="revision"/>, one series per thing, finest tier only.
  /// Empty when nothing is newer; <see langword="null"/> when points after the cursor have already been pruned
  /// from the queue, so the caller has to ask for everything again.
  /// </summary>
  public IReadOnlyList<UsageSeries>? SamplesSince(long revision)
  {
    using var gate = _gate.EnterScope();
    // A cursor at or past the current revision has nothing newer; one taken from another history
    // may also be ahead, and gets the same empty answer rather than null.
    if (revision >= _revision)
    {
      return [];
    }

    // Revisions are consecutive, so the queue still holds every point after the cursor only when
    // its oldest entry is revision + 1 or earlier. An empty queue with revision below _revision
    // means everything newer was pruned.
    if (_added.Count == 0 || _added.Peek().Revision > revision + 1)
    {
      return null;
    }

    List<UsageSeries> newer = [];
    newer.AddRange(_added.Where(each => each.Revision > revision)
      .GroupBy(each => each.Key, each => each.Point)
      .Select(series => new UsageSeries { Key = series.Key, Samples = [.. series], FiveMinutes = [], Hours = [] }));
    return newer;
  }

  /// <summary>Every key usage was recorded under that has not since been pruned at every tier. A snapshot, so
  /// it never changes while somebody is looking at it.</summary>
  public IReadOnlyList<UsageSeriesKey> Keys
  {
    get
    {
      using var gate = _gate.EnterScope();
      return _series.Keys.ToArray();
    }
  }

  /// <summary>Folds one point into a series, creating the series the first time its key is seen. Points are
  /// expected to arrive in time order, and a point that is not later than the latest one already there is not
  /// taken. <c>true</c> when it was taken.</summary>
  public bool Add(UsageSeriesKey key, UsagePoint point)
  {
    ArgumentNullException.ThrowIfNull(key);
    ArgumentNullException.ThrowIfNull(point);

    using var gate = _gate.EnterScope();
    if (!_series.TryGetValue(key, out Tiers? series))
    {
      // The series is stored before the timestamp check, so a refused point can still leave an
      // empty series until the next Advance removes it.
      series = new Tiers();
      _series[key] = series;
    }

    UsagePoint? last = series.Last;
    // Comparing with the latest point in any tier stops a late point from landing in the finest
    // tier before a bucket that already covers its time.
    if (last != null && point.At <= last.At)
    {
      return false;
    }

    // Each stored point counts as one sample, so merged buckets can weight by how many points they
    // hold.
    UsagePoint one = point with { Samples = 1 };
    series.Samples.Add(one);
    // The revision moves before the enqueue so the queued number is the revision this point made;
    // SamplesSince relies on one number per point with no gaps.
    _revision++;
    _added.Enqueue((_revision, key, one));

    return true;
  }

  /// <summary>Folds one scrape into every series it says anything about, at the snapshot's time: the cluster
  /// total, summed over the nodes, or over the containers when there are no nodes and reading them was
  /// forbidden (<see cref="UsageSnapshot.NodesForbidden"/>); one series per node; and one per workload
  /// container, averaged and maxed over its pods. Entries without both CPU and memory are skipped. Prunes the
  /// tiers afterwards.
  /// </summary>
  public void Record(UsageSnapshot snapshot)
  {
    ArgumentNullException.ThrowIfNull(snapshot);
    DateTimeOffset at = snapshot.At;
    List<NodeUsage> nodes = [.. snapshot.Nodes.Where(node => node != null
      && node.Cpu != null && node.Memory != null)];
    List<ContainerUsage> containers = [.. snapshot.Containers.Where(container => container != null
      && container.Cpu != null && container.Memory != null)];

    // Node totals win when nodes are readable; containers stand in for the cluster only when node
    // reads were forbidden, since otherwise an empty node list means no reading.
    if (nodes.Count > 0)
    {
      Cpu cpu = nodes.Select(node => node.Cpu!.Value).Aggregate(Cpu.Zero, (sum, each) => sum + each);
      Memory memory = nodes.Select(node => node.Memory!.Value).Aggregate(Memory.Zero, (sum, each) => sum + each);
      Add(UsageSeriesKey.Cluster,
        Sample(at, cpu, cpu, memory, memory));
    }
    else if (snapshot.NodesForbidden && containers.Count > 0)
    {
      Cpu cpu = containers.Select(container => container.Cpu!.Value).Aggregate(
        Cpu.Zero, (sum, each) => sum + each);
      Memory memory = containers.Select(container => container.Memory!.Value).Aggregate(
        Memory.Zero, (sum, each) => sum + each);
      Add(UsageSeriesKey.Cluster,
        Sample(at, cpu, cpu, memory, memory));
    }

    foreach (NodeUsage node in nodes)
    {
      Add(UsageSeriesKey.Node(node.Name),
        Sample(at, node.Cpu!.Value, node.Cpu.Value, node.Memory!.Value, node.Memory.Value));
    }

    foreach (IGrouping<UsageSeriesKey, ContainerUsage> series in containers
      .GroupBy(container => UsageSeriesKey.Container(container.Workload, container.Container)))
    {
      // Every group from GroupBy has at least one member, so the division below never divides by
      // zero.
      int count = series.Count();
      Add(series.Key,
        Sample(at,
          Cpu.FromMillicores((long)Math.Round(series.Average(pod => (double)pod.Cpu!.Value.Millicores),
            MidpointRounding.AwayFromZero)), series.Max(pod => pod.Cpu!.Value),
          Memory.FromBytes((long)Math.Round(series.Sum(pod => (decimal)pod.Memory!.Value.Bytes) / count,
            MidpointRounding.AwayFromZero)), series.Max(pod => pod.Memory!.Value)));
    }

    // Record takes the lock through Add and Advance separately, so another caller may see the
    // points of a scrape before pruning has run.
    Advance(at);
  }

  /// <summary>Folds every whole window past its tier's span into the next coarser tier, drops hourly buckets
  /// older than <see cref="Retention"/>, removes series left empty, and prunes the queue of added points.
  /// </summary>
  public void Advance(DateTimeOffset now)
  {
    using var gate = _gate.EnterScope();
    // ToList copies the entries so emptied series can be removed from the dictionary during the
    // loop.
    foreach ((UsageSeriesKey key, Tiers tiers) in _series.ToList())
    {
      Roll(tiers.Samples, tiers.FiveMinutes, FiveMinutes, now - SamplesSpan);
      Roll(tiers.FiveMinutes, tiers.Hours, OneHour, now - FiveMinutesSpan);
      // An hourly bucket is labelled by its start, so it is dropped once its start is a full
      // Retention old.
      tiers.Hours.RemoveAll(bucket => bucket.At <= now - Retention);

      if (tiers.IsEmpty)
      {
        _series.Remove(key);
      }
    }

    // The queue is in the order the points were added, so stop at the first one still inside the span.
    while (_added.TryPeek(out (long Revision, UsageSeriesKey Key, UsagePoint Point) oldest)
      && oldest.Point.At <= now - SamplesSpan)
    {
      _added.Dequeue();
    }
  }

  /// <summary>One series over a window at <see cref="UsageWindows.ResolutionOf"/> for it, oldest first: the
  /// points later than the window's start and not later than <paramref name="now"/>, averaged into buckets
  /// when the resolution is coarser than <see cref="SampleInterval"/>. Empty for a thing that has never been
  /// measured.</summary>
  public IReadOnlyList<UsagePoint> PointsOf(UsageSeriesKey key, UsageWindow window, DateTimeOffset now)
  {
    ArgumentNullException.ThrowIfNull(key);
    DateTimeOffset from = now - UsageWindows.SpanOf(window);
    TimeSpan resolution = UsageWindows.ResolutionOf(window);

    List<UsagePoint> points;
    using (_gate.EnterScope())
    {
      if (!_series.TryGetValue(key, out Tiers? tiers))
      {
        return [];
      }

      // A coarser window reads from the coarsest tier down to raw samples; because each point sits
      // in one tier and the tiers follow each other in time, concatenation stays time ordered for
      // Bucketed.
      points = resolution == SampleInterval
        ? [.. tiers.Samples]
        : resolution == FiveMinutes
          ? [.. tiers.FiveMinutes, .. tiers.Samples]
          : [.. tiers.Hours, .. tiers.FiveMinutes, .. tiers.Samples];
    }

    List<UsagePoint> averaged = resolution == SampleInterval
      ? points
      : Bucketed(points, resolution);

    List<UsagePoint> kept = [];
    // Buckets are labelled by their start, so a bucket starting at or before from is dropped even
    // when part of it lies inside the window.
    kept.AddRange(averaged.Where(point => point.At > from && point.At <= now));
    return kept;
  }

  /// <summary>The earliest and latest time a series holds something at, so an empty window can say what is
  /// available instead of that there is nothing. <see langword="null"/> when it holds nothing — pruning
  /// removes a series once it is empty.</summary>
  public UsageCoverage? CoverageOf(UsageSeriesKey key)
  {
    ArgumentNullException.ThrowIfNull(key);
    using var gate = _gate.EnterScope();
    return _series.TryGetValue(key, out Tiers? tiers)
        && tiers.First is { } first
        && tiers.Last is { } last
      ? new UsageCoverage { Since = first.At, Until = last.At }
      : null;
  }

  /// <summary>Everything held, one series per thing that was measured, each bucketed the way it is stored. For
  /// the thing that puts the history in app data and reads it back next launch.</summary>
  public IReadOnlyList<UsageSeries> Series()
  {
    using var gate = _gate.EnterScope();
    List<UsageSeries> series = [];
    series.AddRange(_series.Select(each => new UsageSeries
    {
      Key = each.Key,
      Samples = [.. each.Value.Samples],
      FiveMinutes = [.. each.Value.FiveMinutes],
      Hours = [.. each.Value.Hours]
    }));
    return series;
  }

  /// <summary>When the bucket <paramref name="length"/> long that <paramref name="at"/> falls into began — a whole number of them
  /// from the Unix epoch.</summary>
  public static DateTimeOffset StartOf(DateTimeOffset at, TimeSpan length)
  {
    long since = at.UtcTicks - DateTimeOffset.UnixEpoch.UtcTicks;
    // The double modulo keeps the remainder non-negative for times before the epoch, where % alone
    // would go negative. With a five-minute length, 12:07:30 gives a remainder of 2:30 and starts
    // at 12:05:00; an instant 30 seconds before the epoch starts 4:30 earlier still.
    return DateTimeOffset.UnixEpoch.AddTicks(since - ((since % length.Ticks) + length.Ticks) % length.Ticks);
  }

  private static UsagePoint Sample(
    DateTimeOffset at, Cpu averageCpu, Cpu maxCpu, Memory averageMemory, Memory maxMemory) => new()
    {
      At = at, AverageCpu = averageCpu, MaxCpu = maxCpu, AverageMemory = averageMemory, MaxMemory = maxMemory
    };

  /// <summary>Everything in <paramref name="finer"/> that belongs to a window already over by
  /// <paramref name="limit"/> becomes one bucket <paramref name="length"/> long appended to
  /// <paramref name="coarser"/>, and is gone from the finer level. When the coarser level already ends with a
  /// bucket for the same start, that bucket is merged in rather than a second one being added.</summary>
  private static void Roll(List<UsagePoint> finer, List<UsagePoint> coarser, TimeSpan length,
    DateTimeOffset limit)
  {
    // Only whole windows roll: a bucket leaves the finer tier once it ends at or before the limit.
    // With samples kept one hour, at 13:02 the 11:55–12:00 window rolls while 12:00–12:05 waits.
    while (finer.Count > 0 && StartOf(finer[0].At, length) + length <= limit)
    {
      DateTimeOffset start = StartOf(finer[0].At, length);
      // Tiers are in time order, so one window's points are contiguous from the front.
      List<UsagePoint> group = [.. finer.TakeWhile(point => StartOf(point.At, length) == start)];
      finer.RemoveRange(0, group.Count);

      // Points can be left in the finer tier until the next pass, and a loaded history may already
      // end with a bucket for this start; merging it in keeps one bucket per start and keeps the
      // coarser tier in time order.
      if (coarser.Count > 0 && coarser[^1].At == start)
      {
        // The existing bucket goes first so the group stays oldest first when handed to Merge.
        group.Insert(0, coarser[^1]);
        coarser.RemoveAt(coarser.Count - 1);
      }

      coarser.Add(UsagePoint.Merge(start, group));
    }
  }

  private static List<UsagePoint> Bucketed(List<UsagePoint> points, TimeSpan length)
  {
    List<UsagePoint> buckets = [];
    for (int index = 0; index < points.Count;)
    {
      DateTimeOffset start = StartOf(points[index].At, length);
      // Contiguity of each bucket relies on points being sorted, which the concatenation above
      // provides.
      List<UsagePoint> group = [.. points.Skip(index).TakeWhile(point =>
        StartOf(point.At, length) == start)];
      index += group.Count;
      buckets.Add(UsagePoint.Merge(start, group));
    }

    return buckets;
  }
}
