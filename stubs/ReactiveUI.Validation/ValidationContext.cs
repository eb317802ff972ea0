// Stands in for ReactiveUI.Validation (not served on NuGet), written from this project's callers:
// holds the rules of one view model; the views bind Valid (with ^) and Text (the failing rules' messages).
using System.Reactive.Subjects;

namespace ReactiveUI.Validation.Contexts;

public sealed class ValidationContext : ReactiveObject
{
    private sealed class Rule(string propertyName, string message)
    {
        public string PropertyName { get; } = propertyName;
        public string Message { get; } = message;
        public bool IsValid { get; set; } = true;
    }

    private readonly List<Rule> _rules = new();
    private readonly BehaviorSubject<bool> _valid = new(true);
    private IReadOnlyList<string> _text = Array.Empty<string>();

    /// <summary>True while every rule holds; replays the current state to each new subscriber.</summary>
    public IObservable<bool> Valid => _valid;

    public bool IsValid => _valid.Value;

    /// <summary>The messages of the rules that fail now, in the order the rules were added.</summary>
    public IReadOnlyList<string> Text
    {
        get => _text;
        private set => this.RaiseAndSetIfChanged(ref _text, value);
    }

    /// <summary>Raised with the property name whose rules changed state.</summary>
    internal event Action<string>? RuleStateChanged;

    /// <summary>The messages of the failing rules of one property (all failing rules for null or empty).</summary>
    public IEnumerable<string> GetErrors(string? propertyName)
    {
        lock (_rules)
        {
            return _rules.Where(r => !r.IsValid && (string.IsNullOrEmpty(propertyName) || r.PropertyName == propertyName))
                .Select(r => r.Message).ToArray();
        }
    }

    internal IDisposable Add(string propertyName, IObservable<bool> isValid, string message)
    {
        var rule = new Rule(propertyName, message);
        lock (_rules) _rules.Add(rule);
        var subscription = isValid.Subscribe(valid =>
        {
            bool changed;
            lock (_rules)
            {
                changed = rule.IsValid != valid;
                rule.IsValid = valid;
            }
            if (changed) Refresh(propertyName);
        });
        return System.Reactive.Disposables.Disposable.Create(() =>
        {
            subscription.Dispose();
            lock (_rules) _rules.Remove(rule);
            Refresh(propertyName);
        });
    }

    private void Refresh(string propertyName)
    {
        string[] failing;
        lock (_rules) failing = _rules.Where(r => !r.IsValid).Select(r => r.Message).ToArray();
        Text = failing;
        if (_valid.Value != (failing.Length == 0)) _valid.OnNext(failing.Length == 0);
        RuleStateChanged?.Invoke(propertyName);
    }
}
