// Stands in for ReactiveUI.Validation (not served on NuGet), written from this project's callers:
// this.ValidationRule(vm => vm.Property, IObservable<bool> isValid, "message") adds a rule that fails
// (and shows the message) while the observable's last value is false.
using System.Linq.Expressions;
using ReactiveUI.Validation.Abstractions;

namespace ReactiveUI.Validation.Extensions;

public static class ValidatableViewModelExtensions
{
    public static IDisposable ValidationRule<TViewModel, TProperty>(this TViewModel viewModel,
        Expression<Func<TViewModel, TProperty>> property, IObservable<bool> isValid, string message)
        where TViewModel : IValidatableViewModel
    {
        var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
        var propertyName = body is MemberExpression member ? member.Member.Name : string.Empty;
        return viewModel.ValidationContext.Add(propertyName, isValid, message);
    }
}
