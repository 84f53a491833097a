using System;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Gestisce la finestra principale di un cluster gia' collegato: tree, tab e logs.
/// </summary>
[Route("/clusters/{Context}")]
public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames, IHandleEvent
{
}
