namespace Talneto.ControlX.UIClient.ViewModels.Utils;

/// <summary>
/// The fake UpdateChecker  
/// </summary>
public class FakeUpdateChecker : IUpdateChecker
{
	/// <summary>
	/// Apply updates then restart  
	/// </summary>
	public bool ApplyUpdates()
	{
		// Every member returns a no-update result: an empty version string, false, or empty update
		// info.
		return false;
	}

	/// <summary>
	/// Check for updates  
	/// </summary>
	public Task<string> CheckForUpdatesAsync()
	{
		// An empty string means no newer release was found.
		return Task.FromResult(string.Empty);
	}

	/// <summary>
	/// Download latest update (if any)  
	/// </summary>
	public Task<bool> DownloadLatestVersionAsync(Action<int>? progress = null)
	{
		return Task.FromResult(false);
	}

	/// <summary>
	/// Get update information  
	/// </summary>
	public ICxUpdateInfo GetUpdateInfo()
	{
		return new CxUpdateInfo();
	}

	/// <summary>
	/// Apply update and wait customer exit then restart  
	/// </summary>
	public bool WaitExitThenApplyUpdates()
	{
		return false;
	}
}
