// Stands in for ReactiveUI.Validation (not served on NuGet), written from this project's callers:
// a view model that owns a ValidationContext, which ValidationRule adds its rules to.
namespace ReactiveUI.Validation.Abstractions;

public interface IValidatableViewModel
{
    Contexts.ValidationContext ValidationContext { get; }
}
