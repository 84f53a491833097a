/*
 * Runs each UI event callback, calls ShowTheSamples at once, and, when the callback's task has not
 * finished or has faulted, awaits it and calls ShowTheSamples again unless it was canceled.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Components;

public abstract class SamplesOfThePage : ComponentBase, IHandleEvent
{
    protected abstract void ShowTheSamples();

    Task IHandleEvent.HandleEventAsync(
        EventCallbackWorkItem callback,
        object? arg)
    {
        var callbackTask = callback.InvokeAsync(arg);
        ShowTheSamples();
        return callbackTask.Status is TaskStatus.RanToCompletion or TaskStatus.Canceled
            ? Task.CompletedTask
            : ShowOnceHandledAsync(callbackTask);
    }

    private async Task ShowOnceHandledAsync(Task handled)
    {
        try
        {
            await handled;
        }
        catch
        {
            // A canceled callback ends without the second call, while any other exception is
            // rethrown.
            if (handled.IsCanceled)
                return;
            throw;
        }

        ShowTheSamples();
    }
}
