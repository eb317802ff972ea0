/*
 * Context-menu view model for the actions list, whose reactive commands each forward one menu
 * choice to the shared ControlXService.
 */
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections;

/// <summary>
/// 动作列表的上下文菜单  
/// </summary>
public partial class ActionsContextMenu : SectionContextMenu
{
	private ControlXService _controlXService;

	/// <summary>
	/// 构造函数 
	/// </summary>
	public ActionsContextMenu(ControlXService controlXService)
	{
		_controlXService = controlXService;
	}


	[ReactiveCommand]
	private async Task SetAllGroupLevel(string level)
	{
		// A level that is not an integer, such as "high", is silently ignored; "3" passes 3 to the
		// service.
		if (int.TryParse(level, out var groupLevel)) await _controlXService.SetAllGroupLevel(groupLevel);
	}

	[ReactiveCommand]
	private async Task OffAllScenarios()
	{
		await _controlXService.OffAllActions();
	}

	[ReactiveCommand]
	private async Task AddNewGroup()
	{
		await _controlXService.CreateNewGroup();
	}
}
