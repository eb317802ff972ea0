/*
 * Avalonia uses this data template to turn a data object into a view: AddView stores a factory
 * under a type's full name, Match says whether an object's type has one, and Build calls it.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace Talneto.ControlX.UIClient.ViewLocator;

public class StaticViewLocator : IDataTemplate, IStaticViewLocator
{
    private readonly IDictionary<string, Func<Control>> _container = new Dictionary<string, Func<Control>>();

    /// <param name="activator"></param>
    /// <typeparam name="TType"></typeparam>
    public void AddView<TType>(Func<Control> activator)
    {
        var viewModelKeyName = typeof(TType).FullName;
        if (string.IsNullOrEmpty(viewModelKeyName))
        {
            return;
        }

        // The first registration wins; a later AddView for the same type is ignored without error.
        if (!_container.ContainsKey(viewModelKeyName))
        {
            _container.Add(viewModelKeyName, activator);
        }
    }

    /// <param name="data"></param>
    public Control? Build(object? data)
    {
        if (data is null)
        {
            return null;
        }

        // The key is the exact runtime type, so a subclass does not pick up its base class's view.
        var fullName = data.GetType().FullName;
        if (!string.IsNullOrEmpty(fullName) && _container.TryGetValue(fullName, out var activator))
        {
            return activator.Invoke();
        }

        // An unregistered type gets a visible text placeholder instead of null.
        return new TextBlock { Text = $"Not Found template for: {fullName ?? "<empty>"}" };
    }

    /// <param name="data"></param>
    public bool Match(object? data)
    {
        return data is not null && _container.TryGetValue(data.GetType()?.FullName ?? "", out _);
    }
}
