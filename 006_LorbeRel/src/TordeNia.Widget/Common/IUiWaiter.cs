/*
 * Initialize ties the waiter to a view model; Wait returns an IDisposable, so callers can end a
 * wait with a using block.
 */
using TordeNia.Widget.Common.ViewModels;
using System;

namespace TordeNia.Widget.Common;

public interface IUiWaiter
{
    void Initialize(IViewModel viewModel);

    IDisposable Wait(string message);
}
