using Velopack;

namespace Talneto.ControlX.UIClient.ViewModels.Utils;

/// <summary>
/// The UpdateChecker  
/// </summary>
public class UpdateChecker : IUpdateChecker
{
	private const string PathUpdate = "https://cdn.updates-host.example/ControlX.Client/";
	/// <summary>
	/// Environment variable naming another update feed (a URL or a local folder made by vpk pack);
	/// unset or empty keeps PathUpdate.
	/// </summary>
	public const string FeedVariable = "CONTROLX_UPDATE_FEED";
	private readonly UpdateManager _updateManager;
	private UpdateInfo? _updateInfo;

	public UpdateChecker()
	{
		_updateManager = new UpdateManager(Environment.GetEnvironmentVariable(FeedVariable) is { Length: > 0 } feed ? feed : PathUpdate);
	}

	/// <summary>
	/// Check for updates  
	/// </summary>
	public async Task<string> CheckForUpdatesAsync()
	{
		try
		{
			// Later download and apply calls only act on the info stored here, so this must run
			// first.
			_updateInfo = await _updateManager.CheckForUpdatesAsync();
			if (_updateInfo != null)
				return _updateInfo.TargetFullRelease.Version.ToNormalizedString();
		}
		catch (Exception)
		{
			throw;
		}

		// An empty string is returned when no newer release exists.
		return string.Empty;
	}

	/// <summary>
	/// Download latest update (if any)  
	/// </summary>
	public async Task<bool> DownloadLatestVersionAsync(Action<int>? progress = null)
	{
		// Download failures are swallowed and reported only as false.
		if (_updateInfo != null)
			try
			{
				await _updateManager.DownloadUpdatesAsync(_updateInfo, progress);
				return true;
			}
			catch (Exception)
			{
				// ignored
				return false;
			}

		return false;
	}

	/// <summary>
	/// Apply updates then restart  
	/// </summary>
	public bool ApplyUpdates()
	{
		if (_updateInfo != null)
			try
			{
				// On success this restarts the app, so the true return may never be seen.
				_updateManager.ApplyUpdatesAndRestart(_updateInfo);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}

		return false;
	}

	/// <summary>
	/// Apply update and wait customer exit then restart
	///  (reboot running the process the VelopackAsset was installed with)  
	/// </summary>
	/// <returns>returns True if the updates were applied.</returns>
	public bool WaitExitThenApplyUpdates()
	{
		if (_updateInfo != null)
			try
			{
				// reboot running the process the VelopackAsset was installed with
				_updateManager.WaitExitThenApplyUpdates(_updateInfo);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}

		return false;
	}

	/// <summary>
	/// Get update information  
	/// </summary>
	public ICxUpdateInfo GetUpdateInfo()
	{
		// LastVersion is empty until a check has found an update.
		return new CxUpdateInfo
		{
			LastVersion = _updateInfo?.TargetFullRelease.Version.ToNormalizedString() ??
			              string.Empty
		};
	}
}
