/*
 * Checks for, downloads and applies updates; CheckForUpdatesAsync may return null, and the
 * download takes an optional integer progress callback.
 */
using System;
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.ViewModels.Utils;

public interface IUpdateChecker
{
    Task<string?> CheckForUpdatesAsync();

    Task<bool> DownloadLatestVersionAsync(Action<int>? progress = null);

    bool ApplyUpdates();

    bool WaitExitThenApplyUpdates();

    ICxUpdateInfo GetUpdateInfo();
}
