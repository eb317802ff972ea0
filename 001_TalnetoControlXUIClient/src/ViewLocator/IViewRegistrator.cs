/*
 * Implementers add their views to the IStaticViewLocator they are given.
 */
namespace Talneto.ControlX.UIClient.ViewLocator;

public interface IViewRegistrator
{
    void RegisterViews(IStaticViewLocator viewLocator);
}
