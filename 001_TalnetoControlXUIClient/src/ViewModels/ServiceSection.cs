/*
 * Base view model for one section of a service's menu, with reactive properties for its header,
 * unread count, active flag, status and context menu. The constructor subscribes to language
 * changes and Deactivate unsubscribes. Open marks the section active and zeroes its count.
 */
using Talneto.ControlX.UIClient.ViewModels.Utils;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;


public abstract partial class ServiceSection : ViewModelBase
{
	[Reactive] private string _header = string.Empty;
	[Reactive] private int _notifyCount;
	[Reactive] private bool _isActive;
	[Reactive] private bool _isSimple;
	[Reactive] private string _status;
	[Reactive] private SectionContextMenu _contextMenu;


	/// <summary>
	/// Key given to the localizer to fill Header on each language change.
	/// </summary>
	protected abstract string _headerKey { get; set; }


	public virtual void Activate()
	{
	}

	public virtual void Deactivate()
	{
		LocalizationManager.Localizer.LanguageChanged -= Localizer_LanguageChanged;
	}

	public virtual void Open()
	{
		IsActive = true;
		// Opening a section clears its pending notification count.
		NotifyCount = 0;
	}

	public virtual void Close()
	{
		IsActive = false;
	}

	protected ServiceSection()
	{
		OnLanguageChanged();
		LocalizationManager.Localizer.LanguageChanged += Localizer_LanguageChanged;
	}

	private void Localizer_LanguageChanged(object? sender, EventArgs e)
	{
		OnLanguageChanged();
	}

	protected virtual void OnLanguageChanged()
	{
		Header = LocalizationManager.Localizer[_headerKey];
	}
}
