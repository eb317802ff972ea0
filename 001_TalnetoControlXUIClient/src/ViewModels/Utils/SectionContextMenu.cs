namespace Talneto.ControlX.UIClient.ViewModels.Utils;
/// <summary>
/// 上下文菜单的基类(菜单项)
/// </summary>
public abstract class SectionContextMenu : ViewModelBase
{
	/// <summary>
	///  是否可以点击后自动关闭
	/// </summary>
	public virtual bool IsCloseByClick { get; set; } = true;
}
