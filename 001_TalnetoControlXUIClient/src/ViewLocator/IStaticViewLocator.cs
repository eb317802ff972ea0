/*
 * Registers, per type argument, a factory that creates an Avalonia Control.
 */
using Avalonia.Controls;
using System;

namespace Talneto.ControlX.UIClient.ViewLocator;

public interface IStaticViewLocator
{
    void AddView<TType>(Func<Control> activator);
}
