/*
 * Keeps the parse results of the four most recently used YAML texts, so repeated calls on the same
 * text reuse one reader pass. Under a lock, a lookup compares the whole text ordinally and moves a
 * hit to the end of the list. When the list is full, a new text evicts the entry at the front,
 * which is the least recently used. Each entry defers its documents, reading and outline until
 * first asked for, and each is computed at most once per entry.
 */
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

internal sealed class ManifestTexts
{
    private IManifestReader _reader;

    public const int Kept = 4;

    private readonly Lock _gate;

    private readonly List<Read> _last;

    public ManifestTexts(IManifestReader reader)
    {
        _reader = reader;
        _gate = new Lock();
        _last = new List<Read>(Kept);
    }

    public ManifestDocuments DocumentsOf(string yaml)
    {
        return Of(yaml).Documents.Value;
    }

    public ManifestReading ReadingOf(string yaml)
    {
        return Of(yaml).Reading.Value;
    }

    public ManifestOutline OutlineOf(string yaml)
    {
        return Of(yaml).Outline.Value;
    }

    private Read Of(string yaml)
    {
        ArgumentNullException.ThrowIfNull(yaml);
        using Lock.Scope scope = _gate.EnterScope();
        for (int index = _last.Count - 1; index >= 0; index--)
        {
            Read read = _last[index];
            if (string.Equals(read.Yaml, yaml, StringComparison.Ordinal))
            {
                _last.RemoveAt(index);
                _last.Add(read);
                return read;
            }
        }
        if (_last.Count == Kept)
        {
            _last.RemoveAt(0);
        }
        // The caller reads the Lazy values after the lock is released, so a slow parse does not
        // block lookups of other texts.
        Read created = new Read(yaml, _reader);
        _last.Add(created);
        return created;
    }
    private sealed class Read
    {
                public string Yaml
        {
            get;
        }

                public Lazy<ManifestDocuments> Documents
        {
            get;
        }

                public Lazy<ManifestReading> Reading
        {
            get;
        }

                public Lazy<ManifestOutline> Outline
        {
            get;
        }
        public Read(string yaml, IManifestReader reader)
        {
            Yaml = yaml;
            Documents = new Lazy<ManifestDocuments>(() => reader.ReadDocuments(yaml));
            Reading = new Lazy<ManifestReading>(() => reader.Read(yaml));
            Outline = new Lazy<ManifestOutline>(() => ManifestOutline.Of(yaml));
        }
    }
}
