/*
 * Runs the main window of a bin application by turning button commands into requests to a
 * background service and feeding the replies into bindable properties. Each handler sends one
 * `IpcRequest` through the shared `_ipc` client. It then writes the reply's text, progress or list
 * into properties whose setters raise change notifications and refresh the enabled state of the
 * commands. Three `DispatcherTimer`s keep the view current. The bin list refreshes every 3 seconds
 * for the window's whole life, while deep-clean status (every second) and recover-scan progress
 * (every 2 seconds) are polled only between a successful start request and the first reply saying
 * the job has stopped. Disk-encryption detection and the thumbnail-cache wipe run locally on
 * worker threads instead of going through the service.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IRecycle.App.Infra;
using IRecycle.Core;

namespace IRecycle.App.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// One client is shared by every request in this class, including the timer ticks, so several
    /// `async void` handlers may have requests outstanding on it at the same time.
    /// </summary>
    private readonly IpcClient _ipc = new(3000);
    private readonly DispatcherTimer _poll;
    /// <summary>
    /// Started by `DeepCleanAsync` only after the service accepts the job, and stopped by
    /// `PollDeepCleanAsync` once a status reply reports it is no longer running.
    /// </summary>
    private readonly DispatcherTimer _deepPoll;
    /// <summary>
    /// Started by `RecoverScanAsync` after the service accepts the scan, and stopped by
    /// `PollRecoverAsync` when a poll reply reports the scan finished.
    /// </summary>
    private readonly DispatcherTimer _recoverPoll;
    private BinItemVm? _selected;
    private bool _connected;
    private bool _fdeWarn;
    private bool _deepRunning;
    private double _deepFraction;
    private RetentionOptionVm? _selectedRetention;
    private DiskProtection? _protection;
    private bool _vcInstalled;
    private RecoverItemVm? _selectedRecover;
    private BitmapImage? _recoverPreview;
    private bool _recoverRunning;
    private double _recoverFraction;
    /// <summary>
    /// Set only when a recovered file's destination can be read from the service message;
    /// `RepairFileAsync` uses it to preselect that file in its picker.
    /// </summary>
    private string? _lastRecoveredPath;

    public AppSettings Settings { get; } = AppSettings.Load();
    public ObservableCollection<BinItemVm> Items { get; } = new();
    public RelayCommand RefreshCommand { get; }
    public RelayCommand RestoreCommand { get; }
    public RelayCommand ShredCommand { get; }
    public RelayCommand EmptyCommand { get; }
    public RelayCommand DeepCleanCommand { get; }
    public RelayCommand DeepCleanStopCommand { get; }
    public RelayCommand FastThumbCleanCommand { get; }
    public RelayCommand SaveSettingsCommand { get; }
    public RelayCommand StepCommand { get; }
    public RelayCommand RefreshProtectionCommand { get; }
    public RelayCommand OpenVeraCryptCommand { get; }
    public RelayCommand DownloadVeraCryptCommand { get; }

    // Recover (raw-disk scan + file carving)
    public ObservableCollection<RecoverItemVm> RecoverItems { get; } = new();
    public RelayCommand RecoverScanCommand { get; }
    public RelayCommand RecoverDeepScanCommand { get; }
    public RelayCommand RecoverStopCommand { get; }
    public RelayCommand RecoverSelectedCommand { get; }
    public RelayCommand RepairFileCommand { get; }
    public RelayCommand RecoverSortCommand { get; }
    /// <summary>
    /// An empty key means the recover list has no sort, so it shows the order the service returned.
    /// </summary>
    private string _sortKey = "";
    private bool _sortAsc = true;

    public MainViewModel()
    {
        // WPF re-queries these CanExecute predicates only when `RaiseCanExecuteChanged` is called,
        // so every property a predicate reads raises it from its setter. `Items.Count` is
        // refreshed by `RefreshAsync`.
        RefreshCommand = new RelayCommand(_ => RefreshAsync());
        RestoreCommand = new RelayCommand(_ => RestoreAsync(), _ => Selected is not null);
        ShredCommand = new RelayCommand(_ => ShredAsync(), _ => Selected is not null);
        EmptyCommand = new RelayCommand(_ => EmptyAsync(), _ => Items.Count > 0);
        DeepCleanCommand = new RelayCommand(_ => DeepCleanAsync(), _ => !DeepCleanRunning);
        DeepCleanStopCommand = new RelayCommand(_ => DeepCleanStopAsync(), _ => DeepCleanRunning);
        FastThumbCleanCommand = new RelayCommand(_ => FastThumbCleanAsync(), _ => !DeepCleanRunning);
        SaveSettingsCommand = new RelayCommand(_ => SaveSettingsAsync());
        StepCommand = new RelayCommand(p => Step(p as string));
        RefreshProtectionCommand = new RelayCommand(_ => { LoadProtectionAsync(); RefreshVeraCrypt(); });
        OpenVeraCryptCommand = new RelayCommand(_ => OpenVeraCrypt());
        DownloadVeraCryptCommand = new RelayCommand(_ => { VeraCrypt.OpenDownloadPage(); StatusText = "Opened the VeraCrypt download page in your browser."; });
        RecoverScanCommand = new RelayCommand(_ => RecoverScanAsync(false), _ => !RecoverRunning);
        RecoverDeepScanCommand = new RelayCommand(_ => RecoverScanAsync(true), _ => !RecoverRunning);
        RecoverStopCommand = new RelayCommand(_ => RecoverStopAsync(), _ => RecoverRunning);
        RecoverSelectedCommand = new RelayCommand(_ => RecoverSelectedAsync(), _ => SelectedRecoverItem is not null);
        RepairFileCommand = new RelayCommand(_ => RepairFileAsync());
        RecoverSortCommand = new RelayCommand(p => SortRecover(p as string));
        // Sorting is applied to this default view, not to `RecoverItems`. Clearing and refilling
        // the collection on each poll keeps the chosen sort, because the view's sort descriptions
        // stay in place.
        RecoverView = CollectionViewSource.GetDefaultView(RecoverItems);

        RetentionOptions = new List<RetentionOptionVm>
        {
            new() { Label = "Manual only (I shred myself)", Mode = RetentionMode.Manual },
            new() { Label = "Auto-shred after 7 days", Mode = RetentionMode.Days7 },
            new() { Label = "Auto-shred after 14 days", Mode = RetentionMode.Days14 },
            new() { Label = "Auto-shred after 30 days", Mode = RetentionMode.Days30 },
            new() { Label = "Custom number of days", Mode = RetentionMode.Custom },
        };
        // Assigned to the field so no change notification fires during construction.
        // `LoadConfigAsync` later replaces it with the mode the service reports.
        _selectedRetention = RetentionOptions[0];
        // Only fixed drives that are ready are listed, by root name such as "D:\". If none
        // qualify, the selection falls back to "C:\".
        Drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.Name).ToList();
        SelectedDrive = Drives.FirstOrDefault() ?? "C:\\";

        // The bin poll starts immediately and is never stopped. Each tick calls `RefreshAsync`,
        // which also keeps `ServiceConnected` current.
        _poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        _poll.Tick += (_, _) => RefreshAsync();
        _poll.Start();
        _deepPoll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _deepPoll.Tick += (_, _) => PollDeepCleanAsync();
        _recoverPoll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _recoverPoll.Tick += (_, _) => PollRecoverAsync();
        // These startup loads are fire-and-forget and not awaited, so they finish in whatever
        // order their replies or worker threads complete.
        RefreshAsync();
        CheckFdeAsync();
        LoadConfigAsync();
        LoadProtectionAsync();
        RefreshVeraCrypt();
    }

    // ---- Recover list sorting ------------------------------------------------
    public ICollectionView RecoverView { get; }
    public string NameSortArrow => Arrow("name");
    public string DateSortArrow => Arrow("date");
    public string TypeSortArrow => Arrow("type");
    public string SizeSortArrow => Arrow("size");
    /// <summary>
    /// Only the active column gets an arrow. For example, with `_sortKey` "date" and ascending
    /// order, `DateSortArrow` is " ▲" and the other three are empty.
    /// </summary>
    private string Arrow(string key) => _sortKey != key ? "" : (_sortAsc ? " ▲" : " ▼");

    private void SortRecover(string? key)
    {
        // A missing command parameter is ignored, so the current sort stays as it is.
        if (string.IsNullOrEmpty(key)) return;
        // Clicking the same column again flips the direction. Clicking a different column switches
        // to it in ascending order, so "name" then "name" gives descending, and then "size" gives
        // ascending size.
        if (_sortKey == key) _sortAsc = !_sortAsc;
        else { _sortKey = key; _sortAsc = true; }
        ApplyRecoverSort();
        // All four arrows are raised because the column that was sorted before must lose its arrow
        // as well.
        Raise(nameof(NameSortArrow)); Raise(nameof(DateSortArrow)); Raise(nameof(TypeSortArrow)); Raise(nameof(SizeSortArrow));
    }

    private void ApplyRecoverSort()
    {
        // Maps a column key to the `RecoverItemVm` property it sorts by. An unknown key yields
        // null, which leaves the view unsorted after the clear below.
        string? prop = _sortKey switch
        {
            "name" => nameof(RecoverItemVm.FileName),
            "date" => nameof(RecoverItemVm.Modified),
            "type" => nameof(RecoverItemVm.Category),
            "size" => nameof(RecoverItemVm.Size),
            _ => null,
        };
        RecoverView.SortDescriptions.Clear();
        if (prop is not null) RecoverView.SortDescriptions.Add(new SortDescription(prop, _sortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending));
        // Refresh re-applies the new sort descriptions to the items already in the view.
        RecoverView.Refresh();
    }

    public RecoverItemVm? SelectedRecoverItem
    {
        get => _selectedRecover;
        set
        {
            if (Set(ref _selectedRecover, value))
            {
                // Recovering needs a selection, so the command's enabled state follows this
                // property. The preview text and glyph are raised because they are computed from
                // the selection.
                RecoverSelectedCommand.RaiseCanExecuteChanged();
                Raise(nameof(RecoverPreviewGlyph));
                Raise(nameof(RecoverPreviewInfo));
                // Discarded on purpose: the thumbnail loads in the background, and the method
                // itself checks that the selection has not moved on before it shows the result.
                _ = LoadRecoverThumbnailAsync(value);
            }
        }
    }

    public BitmapImage? RecoverPreviewImage
    {
        get => _recoverPreview;
        // The two visibility flags are computed from the image, so they are raised whenever the
        // image changes.
        set { if (Set(ref _recoverPreview, value)) { Raise(nameof(HasRecoverPreview)); Raise(nameof(HasRecoverGlyph)); } }
    }

    public bool HasRecoverPreview => RecoverPreviewImage is not null;
    public bool HasRecoverGlyph => RecoverPreviewImage is null;

    /// Icon-font glyph for the selected item's category, shown when there's
    /// no image preview.
    public string RecoverPreviewGlyph => SelectedRecoverItem?.Glyph ?? "\uE7C3";
    public string RecoverPreviewInfo => SelectedRecoverItem is null
        ? "Select a file to preview it."
        : $"{SelectedRecoverItem.FileName}\n{SelectedRecoverItem.SizeText}  ·  {SelectedRecoverItem.Category}  ·  {SelectedRecoverItem.Source}\n{SelectedRecoverItem.ModifiedText}";

    /// <summary>
    /// Clears the preview first so the previous item's picture never stays up for a new selection.
    /// Only "Image", "Video" and "Document" items are sent to the service. After the await, the
    /// reply is used only if the same item is still selected, so a slow reply for an earlier click
    /// cannot overwrite a newer one. Any failure leaves the glyph showing.
    /// </summary>
    private async Task LoadRecoverThumbnailAsync(RecoverItemVm? item)
    {
        RecoverPreviewImage = null;
        if (item is null || item.Category is not ("Image" or "Video" or "Document")) return;
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RecoverThumbnail, RecoverId = item.Id });
            if (resp.Ok && !string.IsNullOrEmpty(resp.ThumbnailB64) && SelectedRecoverItem?.Id == item.Id)
                RecoverPreviewImage = DecodePng(Convert.FromBase64String(resp.ThumbnailB64));
        }
        catch { }
    }

    /// <summary>
    /// `OnLoad` makes `EndInit` read the whole stream right away, and `Freeze` makes the bitmap
    /// immutable and usable from any thread. If decoding throws, null is returned and the glyph
    /// preview is shown instead.
    /// </summary>
    private static BitmapImage? DecodePng(byte[] bytes)
    {
        try
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = new MemoryStream(bytes);
            img.EndInit();
            img.Freeze();
            return img;
        }
        catch { return null; }
    }

    /// <summary>
    /// Toggling this enables either the two scan commands or the stop command, never both.
    /// </summary>
    public bool RecoverRunning { get => _recoverRunning; set { if (Set(ref _recoverRunning, value)) { RecoverScanCommand.RaiseCanExecuteChanged(); RecoverDeepScanCommand.RaiseCanExecuteChanged(); RecoverStopCommand.RaiseCanExecuteChanged(); } } }
    public double RecoverFraction { get => _recoverFraction; set => Set(ref _recoverFraction, value); }
    private string _recoverPhase = "";
    public string RecoverPhase { get => _recoverPhase; set => Set(ref _recoverPhase, value); }
    private string _recoverSummary = "No scan run yet. A quick scan finds recently-deleted files with their names; deep scan digs deeper but is slow.";
    public string RecoverSummary { get => _recoverSummary; set => Set(ref _recoverSummary, value); }

    /// <summary>
    /// Only a deep scan asks for confirmation. The running state, progress reset, list clear and
    /// poll timer start happen only after the service accepts the request. A refusal or an
    /// exception leaves the UI idle with the reason in the summary.
    /// </summary>
    private async void RecoverScanAsync(bool deep)
    {
        if (deep && !Confirm("Run a DEEP scan?\n\nIt reads the whole drive looking for file signatures, so it can take a long time. It finds more (files with no name left) but results may be partial.\n\nContinue?")) return;
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RecoverStart, Drive = SelectedDriveLetter(), RecoverDeep = deep });
            if (!resp.Ok) { RecoverSummary = "Recover: " + resp.Error; return; }
            RecoverRunning = true;
            RecoverPhase = "Starting...";
            RecoverFraction = 0;
            RecoverItems.Clear();
            _recoverPoll.Start();
        }
        catch (Exception ex) { RecoverSummary = "Recover error: " + ex.Message + " (is the nullbin service running and elevated?)"; }
    }

    /// <summary>
    /// Only asks the service to stop. `RecoverRunning` stays true until a later poll reports the
    /// scan has ended.
    /// </summary>
    private async void RecoverStopAsync()
    {
        try { await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RecoverStop }); RecoverPhase = "Stopping..."; }
        catch { }
    }

    /// <summary>
    /// Rebuilds the whole list from each poll reply. The selection is carried across by `Id`, and
    /// it becomes null if that item is no longer returned. For example, a reply with 12 found while
    /// still running shows "12 file(s) found so far...", and the first reply that is not running
    /// shows "12 file(s) found." and stops polling. A failed reply or an exception skips that tick.
    /// </summary>
    private async void PollRecoverAsync()
    {
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RecoverPoll });
            if (!resp.Ok) return;
            RecoverPhase = resp.RecoverPhase ?? "";
            RecoverFraction = resp.RecoverFraction;
            var keepId = SelectedRecoverItem?.Id;
            RecoverItems.Clear();
            // A null item list in the reply is treated as empty, which clears the view.
            foreach (var x in resp.RecoverItems ?? new())
                RecoverItems.Add(new RecoverItemVm { Id = x.Id, FileName = x.FileName, Size = x.Size, Modified = x.Modified, Category = x.Category, Source = x.Source, Hint = x.Hint });
            SelectedRecoverItem = RecoverItems.FirstOrDefault(i => i.Id == keepId);
            RecoverSummary = $"{resp.RecoverFound} file(s) found" + (resp.RecoverRunning ? " so far..." : ".");
            if (!resp.RecoverRunning) { RecoverRunning = false; _recoverPoll.Stop(); }
        }
        catch { }
    }

    /// Recovers the highlighted file into a chosen folder, then offers to try
    /// repairing it.
    private async void RecoverSelectedAsync()
    {
        // Runs only with a selection, and the service request is sent only once the user confirms
        // a folder in the picker.
        if (SelectedRecoverItem is null) return;
        var dlg = new Microsoft.Win32.OpenFolderDialog { Title = "Choose a folder to recover into (NOT the same drive if possible)" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            RecoverSummary = "Recovering " + SelectedRecoverItem.FileName + "...";
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RecoverFile, RecoverId = SelectedRecoverItem.Id, RecoverDestDir = dlg.FolderName });
            var msg = resp.Ok ? resp.Message ?? "Recovered." : "Recover failed: " + resp.Error;
            RecoverSummary = msg;
            StatusText = msg;

            // Only offer the repair path when the file actually recovered; the
            // recovered path is taken from the "Recovered to <path>" message.
            if (resp.Ok && (resp.Message ?? "").StartsWith("Recovered to "))
            {
                // Takes everything after the prefix as the path. For example, "Recovered to
                // E:\out\a.jpg" gives "E:\out\a.jpg".
                _lastRecoveredPath = (resp.Message ?? "").Substring("Recovered to ".Length).Trim();
                if (Confirm(msg + "\n\nTry to repair this file now? (Only helps if it opens broken - it fixes structure, never restores lost data.)"))
                    await RepairPathAsync(_lastRecoveredPath);
            }
        }
        catch (Exception ex) { RecoverSummary = "Recover error: " + ex.Message; }
    }

    /// <summary>
    /// If the last recovered file still exists, the picker opens on its folder with the file
    /// preselected. Cancelling the picker sends nothing.
    /// </summary>
    private async void RepairFileAsync()
    {
        var dlg = new Microsoft.Win32.OpenFileDialog { Title = "Pick a recovered file to try to repair" };
        if (_lastRecoveredPath is not null && File.Exists(_lastRecoveredPath))
        {
            dlg.InitialDirectory = Path.GetDirectoryName(_lastRecoveredPath);
            dlg.FileName = Path.GetFileName(_lastRecoveredPath);
        }
        if (dlg.ShowDialog() != true) return;
        await RepairPathAsync(dlg.FileName);
    }

    /// Asks the service to repair the file, then pops the result up in a
    /// dialog so it can't be missed.
    private async Task RepairPathAsync(string path)
    {
        // Both service failures and exceptions end in a message box. A failed reply uses the
        // information icon, and only an exception uses the error icon.
        try
        {
            RecoverSummary = "Repairing " + Path.GetFileName(path) + "...";
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.RepairFile, RepairPath = path });
            var msg = resp.Ok ? resp.Message ?? "Repair attempted." : "Repair failed: " + resp.Error;
            RecoverSummary = msg;
            StatusText = msg;
            System.Windows.MessageBox.Show(msg, "nullbin - Repair", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            RecoverSummary = "Repair error: " + ex.Message;
            System.Windows.MessageBox.Show("Repair error: " + ex.Message, "nullbin - Repair", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Strips the trailing separator so the service receives "D:" for "D:\". Deep Clean, by
    /// contrast, sends `SelectedDrive` unchanged.
    /// </summary>
    private string SelectedDriveLetter() => (SelectedDrive ?? "C:\\").TrimEnd('\\', '/');

    // ---- Bin list --------------------------------------------------------------
    public BinItemVm? Selected
    {
        get => _selected;
        // Restore and Shred act on this item, so both commands re-check their enabled state
        // whenever it changes.
        set { if (Set(ref _selected, value)) { RestoreCommand.RaiseCanExecuteChanged(); ShredCommand.RaiseCanExecuteChanged(); } }
    }

    /// <summary>
    /// `ServiceBadge` is derived from this flag, so it is raised only when the flag actually
    /// changes.
    /// </summary>
    public bool ServiceConnected { get => _connected; set { if (Set(ref _connected, value)) Raise(nameof(ServiceBadge)); } }
    public string ServiceBadge => ServiceConnected ? "Protection active" : "Service offline";

    private string _status = "";
    public string StatusText { get => _status; set => Set(ref _status, value); }
    /// <summary>
    /// Not raised by `Items` itself: `RefreshAsync` raises it after rebuilding the list. For
    /// example, 1 item reads "1 item · " followed by its formatted size, and 2 items read "2 items
    /// · " followed by the formatted sum of their sizes.
    /// </summary>
    public string CountText => Items.Count == 0 ? "Bin is empty" : $"{Items.Count} item{(Items.Count == 1 ? "" : "s")} · {Format.Size(Items.Sum(i => i.Size))}";
    public bool ShowFdeWarning { get => _fdeWarn; set => Set(ref _fdeWarn, value); }
    private string _fdeText = "";
    public string FdeText { get => _fdeText; set => Set(ref _fdeText, value); }

    private string _selectedDrive = "C:\\";
    public List<string> Drives { get; }
    public string SelectedDrive { get => _selectedDrive; set => Set(ref _selectedDrive, value); }

    public bool DeepCleanRunning { get => _deepRunning; set { if (Set(ref _deepRunning, value)) { DeepCleanCommand.RaiseCanExecuteChanged(); DeepCleanStopCommand.RaiseCanExecuteChanged(); FastThumbCleanCommand.RaiseCanExecuteChanged(); } } }
    public double DeepCleanFraction { get => _deepFraction; set => Set(ref _deepFraction, value); }
    private string _deepText = "";
    public string DeepCleanText { get => _deepText; set => Set(ref _deepText, value); }

    // ---- Retention ----
    public List<RetentionOptionVm> RetentionOptions { get; }
    public RetentionOptionVm? SelectedRetention
    {
        get => _selectedRetention;
        // The custom-days input is shown based on `IsCustomRetention`, so that flag is re-raised
        // whenever the mode changes.
        set { if (Set(ref _selectedRetention, value)) Raise(nameof(IsCustomRetention)); }
    }
    public bool IsCustomRetention => SelectedRetention?.Mode == RetentionMode.Custom;
    private int _customDays = 30;
    /// <summary>
    /// Values are clamped before they are stored, so 0 becomes 1 and 5000 becomes 3650.
    /// </summary>
    public int CustomRetentionDays { get => _customDays; set => Set(ref _customDays, Math.Clamp(value, 1, 3650)); }

    // ---- Disk Protection ----
    public DiskProtection? Protection
    {
        get => _protection;
        // The three display strings below are read from `Protection`, so each is raised when it
        // changes.
        set { if (Set(ref _protection, value)) { Raise(nameof(ProtectionState)); Raise(nameof(ProtectionAdvice)); Raise(nameof(ProtectionEdition)); } }
    }
    public string ProtectionState => Protection is null ? "Checking encryption status..." : "Current encryption: " + Protection.State;
    public string ProtectionAdvice => Protection?.Advice ?? "";
    public string ProtectionEdition => Protection is null ? "" : "Windows edition: " + Protection.Edition + "   ·   TPM: " + (Protection.TpmPresent ? "present" : "not detected");

    public bool VeraCryptInstalled { get => _vcInstalled; set { if (Set(ref _vcInstalled, value)) { Raise(nameof(VeraCryptStatus)); Raise(nameof(VeraCryptButtonText)); } } }
    public string VeraCryptStatus => VeraCryptInstalled ? "VeraCrypt is installed on this PC." : "VeraCrypt is not installed yet.";
    public string VeraCryptButtonText => VeraCryptInstalled ? "Open VeraCrypt" : "Download VeraCrypt";

    // ---- Shred settings ----
    public int OverwritePasses { get => Settings.OverwritePasses; set { var v = Math.Clamp(value, 0, 35); if (v != Settings.OverwritePasses) { Settings.OverwritePasses = v; Raise(nameof(OverwritePasses)); } } }
    /// <summary>
    /// Same pattern as the overwrite passes, but the lower bound is 3, so decrementing from 3 does
    /// nothing.
    /// </summary>
    public int KeyOverwritePasses { get => Settings.KeyOverwritePasses; set { var v = Math.Clamp(value, 3, 35); if (v != Settings.KeyOverwritePasses) { Settings.KeyOverwritePasses = v; Raise(nameof(KeyOverwritePasses)); } } }
    private void Step(string? which)
    {
        // The button's command parameter picks the field and the direction. Any other string is
        // ignored.
        if (which == "ow+") OverwritePasses++;
        else if (which == "ow-") OverwritePasses--;
        else if (which == "key+") KeyOverwritePasses++;
        else if (which == "key-") KeyOverwritePasses--;
    }

    /// <summary>
    /// The reply's `Ok` flag decides the service badge, and a thrown request marks the service
    /// offline. Items are shown newest-deleted first. The selection is kept by `Id` across the
    /// rebuild, or becomes null if the item is gone. The count text and the Empty command are
    /// raised by hand because rebuilding `Items` does not notify them.
    /// </summary>
    private async void RefreshAsync()
    {
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.ListBin });
            ServiceConnected = resp.Ok;
            if (!resp.Ok) return;
            var keepId = Selected?.Id;
            Items.Clear();
            foreach (var it in (resp.Items ?? new List<IpcItem>()).OrderByDescending(i => i.DeletedAt))
                Items.Add(new BinItemVm { Id = it.Id, DisplayName = it.DisplayName, OriginalPath = it.OriginalPath, Size = it.OriginalSize, DeletedAt = it.DeletedAt, HasThumbnail = it.HasThumbnail, HasText = it.HasText });
            Selected = Items.FirstOrDefault(i => i.Id == keepId);
            Raise(nameof(CountText)); EmptyCommand.RaiseCanExecuteChanged();
        }
        catch { ServiceConnected = false; }
    }

    /// <summary>
    /// Re-checks the selection inside the handler as well as in CanExecute. The list is refreshed
    /// after either outcome so it reflects the service's state.
    /// </summary>
    private async void RestoreAsync()
    {
        try
        {
            if (Selected is null) return;
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.Restore, Id = Selected.Id });
            StatusText = resp.Ok ? resp.Message ?? "Restored." : "Restore failed: " + resp.Error;
            RefreshAsync();
        }
        catch (Exception ex) { StatusText = "Restore error: " + ex.Message; }
    }

    /// <summary>
    /// Asks for confirmation before anything is sent. The wipe options are built from the current
    /// in-memory settings, including pass counts that have not been saved yet.
    /// </summary>
    private async void ShredAsync()
    {
        try
        {
            if (Selected is null) return;
            if (!Confirm("Permanently shred \"" + Selected.DisplayName + "\"?\n\nThis crypto-erases the file. It cannot be undone.")) return;
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.Shred, Id = Selected.Id, Options = Settings.ToWipeOptions() });
            StatusText = resp.Ok ? "Item crypto-erased." : "Shred failed: " + resp.Error;
            RefreshAsync();
        }
        catch (Exception ex) { StatusText = "Shred error: " + ex.Message; }
    }

    /// <summary>
    /// The confirmation quotes the item count from the last refresh.
    /// </summary>
    private async void EmptyAsync()
    {
        try
        {
            if (Items.Count == 0) return;
            if (!Confirm($"Permanently destroy all {Items.Count} item(s)?\n\nEvery encryption key is destroyed. This cannot be undone.")) return;
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.Empty, Options = Settings.ToWipeOptions() });
            StatusText = resp.Ok ? "Bin emptied. All keys destroyed." : "Empty failed: " + resp.Error;
            RefreshAsync();
        }
        catch (Exception ex) { StatusText = "Empty error: " + ex.Message; }
    }

    /// <summary>
    /// Confirmation comes before the request. The trace directories are gathered in this process
    /// and sent with it. The progress state and the 1-second poll start only if the service accepts
    /// the job.
    /// </summary>
    private async void DeepCleanAsync()
    {
        if (!Confirm("Deep Clean wipes ALL free space on " + SelectedDrive + " and forces a TRIM.\n\nThis neutralises files deleted BEFORE IRecycle. It's slow, temporarily fills the drive, and writes a lot to the disk. Your real files are not touched.\n\nContinue?")) return;
        try
        {
            var req = new IpcRequest
            {
                Op = IpcOp.DeepClean,
                Drive = SelectedDrive,
                PurgeShadow = Settings.PurgeShadowCopies,
                CleanTraces = Settings.CleanAppTraces,
                TraceDirs = AppTraceCleaner.SystemTargetDirs().ToList(),
            };
            var resp = await _ipc.SendAsync(req);
            if (!resp.Ok) { StatusText = "Deep Clean: " + resp.Error; return; }
            DeepCleanRunning = true;
            DeepCleanText = "Starting...";
            DeepCleanFraction = 0;
            _deepPoll.Start();
        }
        catch (Exception ex) { StatusText = "Deep Clean error: " + ex.Message; }
    }

    /// <summary>
    /// Only sends the stop request. `DeepCleanRunning` is cleared later, by the poll, once the
    /// service reports the job has ended.
    /// </summary>
    private async void DeepCleanStopAsync()
    {
        try { await _ipc.SendAsync(new IpcRequest { Op = IpcOp.DeepCleanStop }); DeepCleanText = "Stopping..."; }
        catch { }
    }

    /// <summary>
    /// Copies the phase and progress from each reply. The first reply with `DeepRunning` false
    /// re-enables the commands and stops the timer. Failed replies and exceptions just wait for the
    /// next tick.
    /// </summary>
    private async void PollDeepCleanAsync()
    {
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.DeepCleanStatus });
            if (!resp.Ok) return;
            DeepCleanText = resp.DeepPhase ?? "";
            DeepCleanFraction = resp.DeepFraction;
            if (!resp.DeepRunning)
            {
                DeepCleanRunning = false;
                _deepPoll.Stop();
            }
        }
        catch { }
    }

    /// Thumbnail cache wipe that runs right here in the UI process.
    private async void FastThumbCleanAsync()
    {
        if (!Confirm("Clear the Windows thumbnail cache now?\n\nThis removes the cached image previews that recovery tools can surface. Your taskbar and open folder windows will blink for a second while Explorer restarts.\n\nContinue?")) return;
        try
        {
            DeepCleanText = "Clearing thumbnail cache...";
            var (files, bytes) = await Task.Run(ThumbnailCleaner.ClearNow);
            DeepCleanText = files > 0 ? $"Cleared {files} thumbnail cache file(s) ({Format.Size(bytes)}). Tip: run Deep Clean to also wipe the freed space." : "Thumbnail cache was already empty (or nothing to remove).";
            StatusText = DeepCleanText;
        }
        catch (Exception ex) { StatusText = "Thumbnail clean error: " + ex.Message; }
    }

    /// <summary>
    /// A mode not found among the options falls back to the first one (manual). The custom days
    /// value passes through the 1 to 3650 clamp.
    /// </summary>
    private async void LoadConfigAsync()
    {
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.GetConfig });
            if (resp.Ok && resp.Retention is not null)
            {
                SelectedRetention = RetentionOptions.FirstOrDefault(o => o.Mode == resp.Retention.Mode) ?? RetentionOptions[0];
                CustomRetentionDays = resp.Retention.CustomDays;
            }
        }
        catch { }
    }

    /// <summary>
    /// The local settings file is saved before the service call, so local changes persist even if
    /// the service update fails. Both failure paths say so in the status text.
    /// </summary>
    private async void SaveSettingsAsync()
    {
        Settings.Save();
        try
        {
            var resp = await _ipc.SendAsync(new IpcRequest { Op = IpcOp.SetConfig, Retention = new RetentionConfig { Mode = SelectedRetention!.Mode, CustomDays = CustomRetentionDays } });
            StatusText = resp.Ok ? "Settings saved." : "Saved locally; service update failed: " + resp.Error;
        }
        catch (Exception ex) { StatusText = "Saved locally; service update failed: " + ex.Message; }
    }

    /// <summary>
    /// Detection always targets "C:", whichever drive is selected, and runs on a worker thread. If
    /// it throws, `Protection` stays null and the state keeps its "Checking..." text.
    /// </summary>
    private async void LoadProtectionAsync()
    {
        try
        {
            // Local, read-only detection - no service round-trip needed.
            Protection = await Task.Run(() => FdeManager.GetProtection("C:"));
        }
        catch { }
    }

    private void RefreshVeraCrypt() => VeraCryptInstalled = VeraCrypt.IsInstalled();

    /// <summary>
    /// The same button either launches the installed tool, reporting whether the launch succeeded,
    /// or opens its download page. The Re-check command updates `VeraCryptInstalled` afterwards.
    /// </summary>
    private void OpenVeraCrypt()
    {
        if (VeraCryptInstalled)
        {
            StatusText = VeraCrypt.Launch()
                ? "VeraCrypt opened. Choose System > Encrypt System Partition/Drive, then follow the wizard."
                : "Could not launch VeraCrypt. Open it from the Start Menu instead.";
        }
        else { VeraCrypt.OpenDownloadPage(); StatusText = "Opened the VeraCrypt download page. Install it, then come back and click Re-check."; }
    }

    /// <summary>
    /// Any state other than `On` shows the warning. `Off` gets the explicit message, and every
    /// other state gets the "could not confirm" message. Nothing here hides the warning again, so
    /// it stays until the window is recreated.
    /// </summary>
    private async void CheckFdeAsync()
    {
        try
        {
            var vol = await Task.Run(() => FdeStatus.Check("C:"));
            if (vol.State != EncryptionState.On)
            {
                ShowFdeWarning = true;
                FdeText = vol.State == EncryptionState.Off
                    ? "Your system drive is NOT encrypted. Shredding helps, but full-disk encryption is what truly protects your data if the device is seized. See Disk Protection."
                    : "Could not confirm disk encryption. See Disk Protection to check and turn it on.";
            }
        }
        catch { }
    }

    /// <summary>
    /// Returns true only for Yes. Choosing No or closing the box counts as a refusal.
    /// </summary>
    private static bool Confirm(string msg) =>
        System.Windows.MessageBox.Show(msg, "nullbin", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes;
}
