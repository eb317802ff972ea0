// Stands in for ReactiveUI.Validation (not served on NuGet), written from this project's callers:
// a ReactiveObject with a ValidationContext that reports the failing rules of each property through
// INotifyDataErrorInfo, so Avalonia shows them on the bound fields.
using System.Collections;
using System.ComponentModel;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers;

public abstract class ReactiveValidationObject : ReactiveObject, IValidatableViewModel, INotifyDataErrorInfo
{
    protected ReactiveValidationObject()
    {
        ValidationContext.RuleStateChanged += propertyName =>
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            this.RaisePropertyChanged(nameof(HasErrors));
        };
    }

    public ValidationContext ValidationContext { get; } = new();

    public bool HasErrors => !ValidationContext.IsValid;

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public IEnumerable GetErrors(string? propertyName) => ValidationContext.GetErrors(propertyName);
}
