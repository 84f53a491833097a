/*
 * Runs the single-object delete handler once per listed resource, with at most MostAtOnce
 * deletions in flight. A semaphore enforces the limit, and each per-object task releases its slot
 * when it ends. Each outcome goes to Progress as it finishes. The full set is returned in list
 * order after all have completed, and on cancellation the started deletions are awaited before the
 * cancellation is rethrown.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Deletes a set of objects a few at a time, one deletion's answer after another's.</summary>
internal sealed class DeleteResourcesHandler(ICommandHandler<DeleteResource, ResourceDeletion> deleter)
    : ICommandHandler<DeleteResources, ResourceDeletions>
{
    public async Task<ResourceDeletions> HandleAsync(DeleteResources command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Resources);

        // One deletion per object; the only limit is how many are in flight at once.
        using var gate = new SemaphoreSlim(DeleteResources.MostAtOnce, DeleteResources.MostAtOnce);
        var running = new List<Task<ResourceDeletionOutcome>>(command.Resources.Count);

        try
        {
            foreach (var resource in command.Resources)
            {
                // With ten resources, the first four start at once and the fifth waits here until
                // one of them releases its slot.
                await gate.WaitAsync(cancellationToken);

                // The token can be cancelled after a slot was taken; no task will release that
                // slot, so it is handed back before throwing.
                if (cancellationToken.IsCancellationRequested)
                {
                    gate.Release();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                running.Add(DeleteAsync(command, resource, gate, cancellationToken));
            }
        }
        catch (OperationCanceledException)
        {
            // The continuation swallows the started tasks' own faults or cancellations, so the
            // caught exception is the one rethrown.
            await Task.WhenAll(running).ContinueWith(_ => { }, TaskScheduler.Default);
            throw;
        }

        // Task.WhenAll keeps the order of running, which follows command.Resources rather than
        // finishing order, and rethrows if any deletion threw.
        return new ResourceDeletions { Outcomes = await Task.WhenAll(running), };
    }

    private async Task<ResourceDeletionOutcome> DeleteAsync(
        DeleteResources command,
        NamedResource resource,
        SemaphoreSlim room,
        CancellationToken cancellationToken)
    {
        try
        {
            var deletion = await deleter.HandleAsync(
                new DeleteResource
                {
                    Context = command.Context,
                    Kind = command.Kind,
                    Namespace = resource.Namespace,
                    Name = resource.Name,
                    Propagation = command.Propagation,
                    GracePeriodSeconds = command.GracePeriodSeconds,
                },
                cancellationToken);

            var outcome = new ResourceDeletionOutcome { Resource = resource, Deletion = deletion };

            // Called from whichever task finishes, so reports arrive in finishing order.
            command.Progress?.Report(outcome);
            return outcome;
        }
        finally
        {
            // Released even when the deleter throws, so a failed deletion never leaves a slot
            // permanently taken.
            room.Release();
        }
    }
}
