/*
 * Shows the Revit settings of one application group and lets the user edit, check and save them.
 * The settings come in and go out through mediator requests, corporate lists are read through the
 * corporate settings reader, and running state comes from the process monitor. InitializeAsync
 * must run first: until it sets _source, StartMonitoring and saving do nothing. CanSave doubles as
 * a busy flag shared by the load and save commands, so one file operation cannot start while
 * another is running.
 */
using MaterialDesignThemes.Wpf;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.LaunchApplication;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.LoadSettings;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.SaveAndApplySettings;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.ViewModels.Common;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using TorleTix.UI.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.ObjectModel;
using System.IO;

namespace TorleTix.NordeRo.ViewModels
{
    /// <summary>
    /// Settings for all applications inside a modifiable group.
    /// </summary>
    [AutoRelayCommand]
    public class ModifiableApplicationGroupSettingsViewModel(
        MediatR.IMediator mediator,
        IRevitCorporateSettingsReader corporateReader,
        IProcessMonitor processMonitor,
        IUiDispatcher uiDispatcher
    ) : BaseViewModel
    {
        private readonly MediatR.IMediator _mediator = mediator;
        private readonly IRevitCorporateSettingsReader _corporateReader = corporateReader;
        private readonly IProcessMonitor _processMonitor = processMonitor;
        private readonly IUiDispatcher _uiDispatcher = uiDispatcher;
        /// <summary>
        /// Group passed to InitializeAsync. It stays null until then, and it is replaced with the
        /// new settings only after a save succeeds.
        /// </summary>
        private ModifiableApplicationGroup? _source;
        /// <summary>
        /// Path the current CorporateProjects list was read from. Save compares it with
        /// RsnIniReferencePath to decide whether the file must be read again. Null means nothing
        /// matching is loaded, so any path forces a read.
        /// </summary>
        private string? _loadedRsnPath;
        private string? _loadedIniPath;
        /// <summary>
        /// Stops StartMonitoring from subscribing twice. It also lets dispatcher callbacks that
        /// were already queued exit after StopMonitoring.
        /// </summary>
        private bool _isMonitoring;
        /// <summary>
        /// Set while a launch request is in flight, so that a second launch command is ignored
        /// until the first one finishes.
        /// </summary>
        private bool _isLaunching;
        private bool _isIniConfigurationEnabled;
        private bool _isRsnCorporate;
        private bool _isRevitIniCorporate;
        private string _revitIniReferencePath = string.Empty;
        private string _rsnIniReferencePath = string.Empty;
        /// <summary>
        /// False while the group is loading, while a load or save runs, and permanently if the
        /// initial load failed or the group is not a Revit group.
        /// </summary>
        private bool _canSave;

        public ObservableCollection<ModifiableApplicationListItemViewModel> Applications { get; } = [];
        /// <summary>
        /// Computed on each read: true when any application name contains "Revit" in any case, so
        /// "Autodesk Revit 2024" matches. False while _source is null. Nothing raises change
        /// notification for it except InitializeAsync.
        /// </summary>
        public bool IsRevitGroup => _source?.Applications.Any(application => application.Info.Name.Contains("Revit", StringComparison.OrdinalIgnoreCase)) == true;
        public bool IsIniConfigurationEnabled
        {
            get => _isIniConfigurationEnabled;
            set => Set(ref _isIniConfigurationEnabled, value);
        }

        public bool IsRsnCorporate
        {
            get => _isRsnCorporate;
            // IsRsnPersonal and Projects are both derived from this flag, so they are announced
            // here; neither raises a notification of its own.
            set => Set(ref _isRsnCorporate, value, () =>
            {
                OnPropertyChanged(nameof(IsRsnPersonal));
                OnPropertyChanged(nameof(Projects));
            });
        }

        /// <summary>
        /// Inverse of IsRsnCorporate with no field of its own. Setting it to true stores false in
        /// IsRsnCorporate.
        /// </summary>
        public bool IsRsnPersonal
        {
            get => !IsRsnCorporate;
            set => IsRsnCorporate = !value;
        }

        public bool IsRevitIniCorporate
        {
            get => _isRevitIniCorporate;
            set => Set(ref _isRevitIniCorporate, value, () => OnPropertyChanged(nameof(IsRevitIniPersonal)));
        }

        public bool IsRevitIniPersonal
        {
            get => !IsRevitIniCorporate;
            set => IsRevitIniCorporate = !value;
        }

        public string RevitIniReferencePath
        {
            get => _revitIniReferencePath;
            set => Set(ref _revitIniReferencePath, value);
        }

        public string RsnIniReferencePath
        {
            get => _rsnIniReferencePath;
            set => Set(ref _rsnIniReferencePath, value);
        }

        public ObservableCollection<RevitServerProject> PersonalProjects { get; } = [];
        public ObservableCollection<RevitServerProject> CorporateProjects { get; } = [];
        public ObservableCollection<RevitIniEntry> PersonalIniEntries { get; } = [];
        public ObservableCollection<RevitIniEntry> CorporateIniEntries { get; } = [];

        /// <summary>
        /// Switches between the two project lists without copying them, so edits through Projects
        /// land in whichever list is current.
        /// </summary>
        public ObservableCollection<RevitServerProject> Projects
            => IsRsnCorporate ? CorporateProjects : PersonalProjects;

        public bool CanSave
        {
            get => _canSave;
            private set => Set(ref _canSave, value);
        }

        /// <summary>
        /// Queue for all user messages; each message stays visible for three seconds.
        /// </summary>
        public SnackbarMessageQueue Notifications { get; } = new(TimeSpan.FromSeconds(3d));

        /// <summary>
        /// Rebuilds the application list for the given group, then loads the group's Revit
        /// settings. A group that is not a Revit group only gets a notice and keeps CanSave false.
        /// </summary>
        public async Task InitializeAsync(ModifiableApplicationGroup group)
        {
            _source = group;
            // Locks the commands until the settings have loaded. If loading throws, the lock stays
            // and only the error is shown.
            CanSave = false;
            // IsRevitGroup has just changed, because it reads _source directly.
            OnPropertyChanged(nameof(IsRevitGroup));
            Applications.Clear();
            foreach (var application in group.Applications)
            {
                var item = new ModifiableApplicationListItemViewModel
                {
                    Source = application
                };
                // Refreshed before the item is added, so that the first sort already sees the
                // correct running state.
                item.RefreshProcessState();
                Applications.Add(item);
            }
            SortApplications();
            if (!IsRevitGroup)
            {
                Notifications.Enqueue(new SettingsMessage("Для этого приложения пока нет доступных настроек."));
                return;
            }
            try
            {
                var settings = await _mediator.Send(new LoadRevitSettingsRequest(group.Id));
                IsIniConfigurationEnabled = settings.IsIniConfigurationEnabled;
                IsRsnCorporate = settings.IsRsnCorporate;
                IsRevitIniCorporate = settings.IsRevitIniCorporate;
                RevitIniReferencePath = settings.RevitIniReferencePath;
                RsnIniReferencePath = settings.RsnIniReferencePath;
                Replace(PersonalProjects, settings.PersonalProjects);
                Replace(CorporateProjects, settings.CorporateProjects);
                Replace(PersonalIniEntries, settings.PersonalIniEntries);
                Replace(CorporateIniEntries, settings.CorporateIniEntries);
                // A load path is remembered only when the stored corporate list is non-empty.
                // Otherwise it stays null, so the first save in corporate mode reads the
                // referenced file.
                _loadedRsnPath = CorporateProjects.Count > 0 ? RsnIniReferencePath : null;
                _loadedIniPath = CorporateIniEntries.Count > 0 ? RevitIniReferencePath : null;
                CanSave = true;
            }
            catch (Exception ex)
            {
                ShowError("Не удалось загрузить настройки приложения.", ex);
            }
        }

        /// <summary>
        /// Does nothing if monitoring is already on or no group is loaded. It registers the group's
        /// application infos with the monitor, subscribes, and calls the handler once so the list
        /// is current before the first event arrives.
        /// </summary>
        public void StartMonitoring()
        {
            if (_isMonitoring || _source is null)
            {
                return;
            }
            _processMonitor.Track(_source.Applications.Select(application => application.Info));
            _isMonitoring = true;
            _processMonitor.ProcessStatesUpdated += OnProcessStatesUpdated;
            OnProcessStatesUpdated(this, EventArgs.Empty);
        }

        public void StopMonitoring()
        {
            // Cleared before unsubscribing, so a refresh already queued on the dispatcher sees
            // false and skips its work.
            _isMonitoring = false;
            _processMonitor.ProcessStatesUpdated -= OnProcessStatesUpdated;
        }

        /// <summary>
        /// Every change to Applications goes through the UI dispatcher. The _isMonitoring check
        /// runs inside the callback because monitoring may have stopped between the event and the
        /// dispatch.
        /// </summary>
        private void OnProcessStatesUpdated(object? sender, EventArgs e)
        {
            _uiDispatcher.Invoke(() =>
            {
                if (!_isMonitoring)
                {
                    return;
                }
                foreach (var application in Applications)
                {
                    application.RefreshProcessState();
                }
                SortApplications();
            });
        }

        /// <summary>
        /// Orders running applications first, then by name ignoring case. Items are moved in place,
        /// so the same item instances stay in the collection. After step i, positions 0 to i
        /// already match the sorted array, so IndexOf always finds the next item at or after i.
        /// Example: [A stopped, B running] sorts to [B, A]; at index 0, B is found at 1 and Move(1,
        /// 0) runs, then A is already at index 1.
        /// </summary>
        private void SortApplications()
        {
            var sorted = Applications
                .OrderByDescending(application => application.IsRunning)
                .ThenBy(application => application.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();
            for (int index = 0; index < sorted.Length; index++)
            {
                var currentIndex = Applications.IndexOf(sorted[index]);
                if (currentIndex != index)
                {
                    Applications.Move(currentIndex, index);
                }
            }
        }

        public AsyncRelayCommand<ModifiableApplicationListItemViewModel> LaunchApplicationCommand { get; }
        private async Task LaunchApplication(ModifiableApplicationListItemViewModel? application)
        {
            // Ignores the request if a launch is already running, if the item is null or cannot
            // launch, or if it does not belong to this group's list.
            if (_isLaunching || application?.CanLaunch != true || !Applications.Contains(application))
            {
                return;
            }
            _isLaunching = true;
            try
            {
                // A false result from the request means the launch did not happen; a message is
                // shown instead of an error.
                if (!await _mediator.Send(new LaunchApplicationRequest(application.Source.Info)))
                {
                    Notifications.Enqueue(new SettingsMessage($"Не удалось запустить «{application.Name}». Проверьте, что приложение установлено и доступно."));
                }
            }
            catch (Exception ex)
            {
                ShowError($"Не удалось запустить «{application.Name}».", ex);
            }
            finally
            {
                _isLaunching = false;
            }
        }

        public RelayCommand AddProjectCommand { get; }
        /// <summary>
        /// Only the personal lists are edited by hand. The corporate lists are replaced only by
        /// reading a file.
        /// </summary>
        private void AddProject() => PersonalProjects.Add(new());
        public RelayCommand<RevitServerProject> RemoveProjectCommand { get; }
        private void RemoveProject(RevitServerProject project) => PersonalProjects.Remove(project);
        public RelayCommand AddIniEntryCommand { get; }
        private void AddIniEntry() => PersonalIniEntries.Add(new());
        public RelayCommand<RevitIniEntry> RemoveIniEntryCommand { get; }
        private void RemoveIniEntry(RevitIniEntry entry) => PersonalIniEntries.Remove(entry);

        public AsyncRelayCommand LoadCorporateProjectsCommand { get; }
        /// <summary>
        /// Lets the user pick a corporate projects file and reads it. Cancelling the dialog returns
        /// early, but the finally block still sets CanSave back to true. The success message
        /// reports how many projects were read.
        /// </summary>
        private async Task LoadCorporateProjects()
        {
            if (!CanSave)
            {
                return;
            }
            CanSave = false;
            try
            {
                // The dialog opens at the path currently typed in the reference field.
                var path = SelectFile("Выберите корпоративный файл проектов", "json", RsnIniReferencePath);
                if (path is null)
                {
                    return;
                }
                await ReadCorporateProjects(path);
                Notifications.Enqueue(new SettingsMessage($"Схема верна. Загружено проектов: {CorporateProjects.Count}. Выберите нужные и нажмите «Сохранить»."));
            }
            catch (Exception ex)
            {
                ShowError("Не удалось загрузить файл проектов. Проверьте путь и доступ к файлу.", ex);
            }
            finally
            {
                CanSave = true;
            }
        }

        public AsyncRelayCommand LoadCorporateIniCommand { get; }
        /// <summary>
        /// Same flow as loading projects, but for the corporate INI file and CorporateIniEntries.
        /// </summary>
        private async Task LoadCorporateIni()
        {
            if (!CanSave)
            {
                return;
            }
            CanSave = false;
            try
            {
                var path = SelectFile("Выберите корпоративный Revit.ini", "ini", RevitIniReferencePath);
                if (path is null)
                {
                    return;
                }
                await ReadCorporateIni(path);
                Notifications.Enqueue(new SettingsMessage($"Схема верна. Загружено настроек: {CorporateIniEntries.Count}. Нажмите «Сохранить»."));
            }
            catch (Exception ex)
            {
                ShowError("Не удалось загрузить Revit.ini. Проверьте путь и доступ к файлу.", ex);
            }
            finally
            {
                CanSave = true;
            }
        }

        public AsyncRelayCommand SaveAndApplyRevitSettingsCommand { get; }
        /// <summary>
        /// Checks the settings, builds a copy of the group with them and sends it to be saved and
        /// applied.
        /// </summary>
        private async Task SaveAndApplyRevitSettings()
        {
            if (!CanSave || _source is null)
            {
                return;
            }
            CanSave = false;
            try
            {
                // A corporate INI path that changed since the last read is read again and saving
                // continues. The read sets both paths to the trimmed value, so the next comparison
                // matches.
                if (IsRevitIniCorporate && _loadedIniPath != RevitIniReferencePath)
                {
                    await ReadCorporateIni(RevitIniReferencePath.Trim());
                }
                // A changed projects path is read, and the save then stops. Selections carried
                // over from the old list may differ, so the user checks them and presses Save
                // again. On the second press the paths match and saving proceeds.
                if (IsRsnCorporate && _loadedRsnPath != RsnIniReferencePath)
                {
                    await ReadCorporateProjects(RsnIniReferencePath.Trim());
                    Notifications.Enqueue(new SettingsMessage("Файл проверен. Проверьте выбор проектов и нажмите «Сохранить» ещё раз."));
                    return;
                }
                // Built from trimmed clones, so the saved settings do not share instances with the
                // lists the user keeps editing.
                var settings = new RevitSettings
                {
                    IsIniConfigurationEnabled = IsIniConfigurationEnabled,
                    IsRsnCorporate = IsRsnCorporate,
                    IsRevitIniCorporate = IsRevitIniCorporate,
                    RevitIniReferencePath = RevitIniReferencePath,
                    RsnIniReferencePath = RsnIniReferencePath,
                    PersonalProjects = [.. PersonalProjects.Select(CloneProject)],
                    CorporateProjects = [.. CorporateProjects.Select(CloneProject)],
                    PersonalIniEntries = [.. PersonalIniEntries.Select(CloneEntry)],
                    CorporateIniEntries = [.. CorporateIniEntries.Select(CloneEntry)],
                };
                // A failed check throws into the catch block. A FormatException or
                // InvalidOperationException has its own message shown.
                RevitSettingsValidation.Validate(settings);
                // A fresh group object carries the new settings. _source is left untouched until
                // the request succeeds.
                var group = new ModifiableApplicationGroup
                {
                    Id = _source.Id,
                    Name = _source.Name,
                    Description = _source.Description,
                    ModifiableApplicationIds = _source.ModifiableApplicationIds,
                    RevitSettings = settings,
                };
                group.Applications.AddRange(_source.Applications);
                await _mediator.Send(new SaveAndApplyRevitSettingsRequest(group));
                // Reached only after the send succeeds, so a failed save leaves the previously
                // loaded settings in _source.
                _source.RevitSettings = settings;
                Notifications.Enqueue(new SettingsMessage(IsIniConfigurationEnabled
                    ? "Настройки сохранены в AppData и применены."
                    : "Настройки сохранены в AppData. Применение отключено."));
            }
            catch (Exception ex)
            {
                ShowError("Не удалось сохранить настройки.", ex);
            }
            finally
            {
                CanSave = true;
            }
        }

        public RelayCommand CloseCommand { get; }
        private void Close() => CloseDialogHost();

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. The dialog is owned by
        /// the active window, falling back to the main window, and is shown without an owner if
        /// neither exists.
        /// </summary>
        private static string? SelectFile(string title, string extension, string currentPath)
        {
            using var dialog = new CommonOpenFileDialog
            {
                Title = title,
                IsFolderPicker = false,
                Multiselect = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                DefaultFileName = currentPath.Trim(),
            };
            dialog.Filters.Add(new CommonFileDialogFilter($"Файлы {extension.ToUpperInvariant()}", extension));
            var owner = System.Windows.Application.Current?.Windows.Cast<System.Windows.Window>().FirstOrDefault(window => window.IsActive)
                ?? System.Windows.Application.Current?.MainWindow;
            return (owner is null ? dialog.ShowDialog() : dialog.ShowDialog(owner)) == CommonFileDialogResult.Ok ? dialog.FileName : null;
        }

        /// <summary>
        /// Reads the corporate project list from the path and records that path as loaded. A blank
        /// path throws a FormatException, whose text ShowError shows as is.
        /// </summary>
        private async Task ReadCorporateProjects(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FormatException("Укажите путь к корпоративному файлу проектов или выберите его кнопкой с папкой.");
            }
            var projects = await _corporateReader.ReadProjectsAsync(path);
            // Keeps the user's choices across reloads. A new project is selected if a previously
            // selected one had the same name (ignoring case) and exactly the same version.
            // Example: "Tower" 2024 selected before, file has "tower" 2024, so it is selected;
            // "Tower" 2023 is not.
            foreach (var project in projects)
            {
                project.IsSelected = CorporateProjects.Any(previous => previous.IsSelected
                    && string.Equals(previous.Project, project.Project, StringComparison.OrdinalIgnoreCase)
                    && previous.Version == project.Version);
            }
            Replace(CorporateProjects, projects);
            RsnIniReferencePath = path;
            _loadedRsnPath = path;
        }

        /// <summary>
        /// Reads the corporate INI entries and records the path as loaded. Earlier entries are
        /// discarded without any merging.
        /// </summary>
        private async Task ReadCorporateIni(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FormatException("Укажите путь к корпоративному Revit.ini или выберите его кнопкой с папкой.");
            }
            var entries = await _corporateReader.ReadIniAsync(path);
            Replace(CorporateIniEntries, entries);
            RevitIniReferencePath = path;
            _loadedIniPath = path;
        }

        /// <summary>
        /// Turns the exception type into a user message; types that are not listed fall back to the
        /// caller's message. FileNotFound, DirectoryNotFound and PathTooLong come before the
        /// general IOException so that each gets its own text. The full exception text is passed
        /// along as detail.
        /// </summary>
        private void ShowError(string message, Exception exception)
        {
            var displayMessage = exception switch
            {
                FileNotFoundException => "Файл по указанному пути не существует. Проверьте путь или выберите другой файл кнопкой с папкой.",
                DirectoryNotFoundException => "Папка по указанному пути не найдена или недоступна. Проверьте путь и подключение к сетевой папке.",
                UnauthorizedAccessException or System.Security.SecurityException => "Нет доступа к файлу или папке. Проверьте права доступа и убедитесь, что указан путь к файлу, а не к папке.",
                PathTooLongException => "Путь к файлу слишком длинный. Переместите файл в папку с более коротким путём.",
                ArgumentException or NotSupportedException => "Некорректный путь к файлу. Проверьте его запись или выберите файл кнопкой с папкой.",
                IOException => "Не удалось прочитать или записать файл. Возможно, он занят другой программой или сетевой ресурс недоступен. Проверьте доступ и повторите попытку.",
                FormatException or InvalidOperationException => exception.Message,
                _ => message,
            };
            Notifications.Enqueue(new SettingsMessage(displayMessage, exception.ToString()));
        }

        /// <summary>
        /// Project, version and IP are trimmed; the selection flag is copied.
        /// </summary>
        private static RevitServerProject CloneProject(RevitServerProject project) => new()
        {
            Project = project.Project.Trim(),
            Version = project.Version.Trim(),
            Ip = project.Ip.Trim(),
            IsSelected = project.IsSelected,
        };

        /// <summary>
        /// Section and property are trimmed, but the value is kept exactly as entered.
        /// </summary>
        private static RevitIniEntry CloneEntry(RevitIniEntry entry) => new()
        {
            Section = entry.Section.Trim(),
            Property = entry.Property.Trim(),
            Value = entry.Value,
        };

        /// <summary>
        /// Empties the target and adds the new items one by one, keeping the same collection
        /// instance.
        /// </summary>
        private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (var item in items)
            {
                target.Add(item);
            }
        }
    }
}
