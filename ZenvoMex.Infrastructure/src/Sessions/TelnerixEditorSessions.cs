using System.Text.Json.Serialization.Metadata;
using ZenvoMex.Domain.Sessions;

namespace ZenvoMex.Infrastructure.Sessions;

/// <summary>What the desktop's editor sessions store reads and writes the session's file with.</summary>
internal static class TelnerixEditorSessions
{
    /// <summary>The generated contract of the whole session, tabs included.</summary>
    public static JsonTypeInfo<TelnerixSession> TypeInfo => TelnerixSessionJsonContext.Default.TelnerixSession;
}
