/*
 * Presents the scheduler's jobs as a list sorted by Order and turns commands on it into requests
 * to ControlXService, posting a snackbar message after most requests. The constructor wraps the
 * passed-in Jobs collection in two DynamicData pipelines. One keeps JobsSorted ordered as any
 * job's Order changes. The other reports whether any job is selected. The reorder, delete, paste,
 * clone and test commands send requests and never add, remove or reorder items in Jobs themselves.
 * CopyJob stores a job in ClipboardedJob, which enables PasteJob; paste and clone both build their
 * copies through PasteCore and GetUniqueName.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using DynamicData;
using DynamicData.Binding;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.ViewModels
{
    public partial class JobsCollectionViewModel : ViewModelBase
    {
        ControlXService _controlXService;
        SnackbarService _snackbarService;
        /// <summary>
        /// The view handles this interaction to ask the user for a yes/no answer, and both delete
        /// commands send a request only when it returns true.
        /// </summary>
        public Interaction<ConfirmRemoveViewModel, bool> ConfirmRemove { get; } = new();

        [Reactive]
        private ObservableCollection<JobViewModel> _jobs;
        [Reactive]
        private ReadOnlyObservableCollection<JobViewModel> _jobsSorted;
        [Reactive]
        private IObservable<bool> _isSelected;
        [Reactive]
        private JobViewModel _clipboardedJob;
        IObservable<bool> _isClipboard;

        public JobsCollectionViewModel(ObservableCollection<JobViewModel> jobViewModels, ControlXService controlXService, SnackbarService snackbarService)
        {
            _controlXService = controlXService;
            _snackbarService = snackbarService;

            Jobs = jobViewModels;

            // AutoRefresh re-sorts when a job's Order property changes, not only when items are
            // added or removed, so JobsSorted follows order updates made to existing jobs.
            Jobs.ToObservableChangeSet()
                .AsObservableList()
                .Connect()
                .AutoRefresh(x => x.Order)
                .Sort(SortExpressionComparer<JobViewModel>.Ascending(x => x.Order))
                .ObserveOn(new AvaloniaSynchronizationContext())
                .Bind(out var jobsSorted)
                .DisposeMany()
                .Subscribe();

            _jobsSorted = jobsSorted;

            // The Select ignores the change set and rescans all of Jobs, so one selection change
            // anywhere yields the current "any selected" answer.
            IsSelected = Jobs.ToObservableChangeSet()
                .AsObservableList()
                .Connect()
                .AutoRefresh(x => x.IsSelected)
                .ObserveOn(new AvaloniaSynchronizationContext())
                .DisposeMany()
                .Select(x => Jobs.Any(j => j is not null && j.IsSelected));

            IsSelected.Subscribe();

            // This drives PasteJob's CanExecute, so paste stays disabled until something has been
            // copied.
            _isClipboard = this.WhenAnyValue(viewModel => viewModel.ClipboardedJob).Select(clipboard => clipboard != null);
        }

        [ReactiveCommand]
        private async Task JobUp(JobViewModel jobViewModel)
        {
            // Order 1 is treated as the first position, so for example a job at 3 requests 2 and a
            // job at 1 sends nothing.
            if (jobViewModel.Order > 1)
            {
                await _controlXService.SetJobOrder(jobViewModel.JobId, jobViewModel.Order - 1);
            }
        }

        [ReactiveCommand]
        private async Task JobDown(JobViewModel jobViewModel)
        {
            var currentOrder = jobViewModel.Order;
            // When Jobs is empty, maxOrder is null, the lifted comparison below is false, and no
            // request is sent.
            var maxOrder = Jobs.MaxBy(x => x.Order)?.Order;

            if (currentOrder < maxOrder)
            {
                await _controlXService.SetJobOrder(jobViewModel.JobId, jobViewModel.Order + 1);
            }
        }

        [ReactiveCommand]
        private async Task JobToStart(JobViewModel jobViewModel)
        {
            if (jobViewModel.Order > 1)
            {
                await _controlXService.SetJobOrder(jobViewModel.JobId, 1);
            }
        }

        [ReactiveCommand]
        private async Task JobToEnd(JobViewModel jobViewModel)
        {
            var maxOrder = Jobs.MaxBy(x => x.Order)?.Order;

            if (maxOrder is { } maxOrderValue)
            {
                var currentOrder = jobViewModel.Order;

                if (currentOrder < maxOrderValue)
                {
                    // Requests the current highest Order, for example 7 when the orders run from 1
                    // to 7.
                    await _controlXService.SetJobOrder(jobViewModel.JobId, maxOrderValue);
                }
            }
        }

        [ReactiveCommand]
        private void InvertSelect()
        {
            // When no job is selected, this selects every job; when at least one is selected, it
            // clears every selection.
            var select = !Jobs.Any(s => s.IsSelected);

            foreach (var job in Jobs)
            {
                job.IsSelected = select;
            }
        }

        [ReactiveCommand]
        private async Task DeleteJob(JobViewModel jobViewModel)
        {
            var confirm = await ConfirmRemove.Handle(new()
            {
                Message = $"{LocalizationManager.Localizer["RemoveJob"]} - {jobViewModel.Name}?"
            });

            if (confirm)
            {
                // When ToDto yields null, nothing is removed and no message is posted.
                if (JobsToDto.ToDto(jobViewModel) is { } job)
                {
                    await _controlXService.RemoveJob(job);
                    _snackbarService.Post($"Job '{job.Name}' request to delete");
                }
            }
        }

        [ReactiveCommand]
        private async Task DeleteSelected()
        {
            // The query is lazy, so the selection is read only when the ids are enumerated, after
            // the dialog has closed.
            var jobs = Jobs.Where(x => x.IsSelected);

            var confirm = await ConfirmRemove.Handle(new()
            {
                Message = LocalizationManager.Localizer["RemoveSelectedJobsQ"]
            });

            if (confirm)
            {
                var ids = jobs.Select(x => x.JobId);
                await _controlXService.RemoveJobs(ids);
                _snackbarService.Post("Selected jobs request to delete");
            }
        }

        [ReactiveCommand]
        private void CopyJob(JobViewModel jobViewModel)
        {
            // This stores a reference rather than a snapshot, so a later paste copies the job as
            // it is at paste time.
            ClipboardedJob = jobViewModel;

            _snackbarService.Post($"Job '{jobViewModel.Name}' copy to clipboard");
        }

        [ReactiveCommand(CanExecute = nameof(_isClipboard))]
        private async Task PasteJob()
        {
            if (ClipboardedJob is { } job)
            {
                await PasteCore(job);
            }
        }

        async Task PasteCore(JobViewModel job)
        {
            if (JobsToDto.ToDto(job) is { } dto)
            {
                // Assigning the unique name before the id change and the request means the copy
                // never reuses a name already in Jobs.
                dto.Name = GetUniqueName(dto.Name);

                // Clears the source job's id on the copy before it is sent to AddOrUpdateJob.
                dto.JobId = 0;
                await _controlXService.AddOrUpdateJob(dto);
                _snackbarService.Post($"Job '{dto.Name}' request to paste from clipboard");
            }
        }

        [ReactiveCommand]
        private async Task CloneJobs()
        {
            // The loop clears IsSelected on each job it visits, and the pasted copies arrive in
            // Jobs while it awaits, so the selection is copied first.
            var jobs = Jobs.Where(x => x.IsSelected).ToList();

            foreach (var job in jobs)
            {
                await PasteCore(job);
                // If PasteCore throws, the loop stops, and jobs not yet reached keep their
                // selection.
                job.IsSelected = false;
            }
        }

        /// <summary>
        /// Tests a job: the controller runs the actions of its on time now.
        /// </summary>
        [ReactiveCommand]
        private async Task RunJob(JobViewModel jobViewModel)
        {
            if (JobsToDto.ToDto(jobViewModel) is SchedulerJobDto job)
            {
                await _controlXService.TestActions(job.OnTime.Actions);
                _snackbarService.Post($"Job '{job.Name}' actions request to test");
            }
        }

        string GetUniqueName(string originalName)
        {
            var name = $"{originalName} - Copy";
            var pattern = $"{name} #";
            var i = 1;

            // Only positive integer suffixes after the "# " pattern count, so names such as "A -
            // Copy #x" or "A - Copy #0" are ignored.
            var existingNumbers = _jobs
                .Where(x => x.Name.StartsWith(pattern))
                .Select(x => x.Name[pattern.Length..])
                .Select(x => int.TryParse(x, out var n) ? n : -1)
                .Where(x => x > 0)
                .ToList();

            if (existingNumbers.Count > 0)
            {
                // Starts from the highest existing number. With "A - Copy #2" and "A - Copy #5"
                // present, name becomes "A - Copy #5". The loop then rebuilds "#5", finds it
                // taken, and returns "A - Copy #6".
                i = existingNumbers.Max();
                name += $" #{i}";
            }

            // When no numbered copy exists but "A - Copy" does, i is still 1, so the loop tries "A
            // - Copy #1", then "#2", and so on.
            while (_jobs.FirstOrDefault(x => x.Name == name) != null)
            {
                name = $"{originalName} - Copy #{i++}";
            }

            return name;
        }
    }
}
