/*
 * Holds the process-wide preview, dimming-curve, shape and tag collections behind static accessors
 * that throw until Init has run, and keeps the preview collection in step with its file on disk.
 * Init must come first, and CreateWatcher then needs the preview file name that Init builds from
 * the previews directory. File change and create events feed one shared one-shot timer, so a burst
 * of events ends in a single reload after a quiet second, with watcher events unhooked while the
 * reload runs. Save mutes the watcher around its own write, and Dispose tears down both watcher
 * and timer.
 */
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.DotNetShared.OS.Interfaces;
using static ZenriVel.DotNetShared.Global;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;

namespace ZenriVel.Preview
{
    public static class PreviewCollections
    {
        /// <summary>
        /// Serves both as the preview file's name inside the previews directory and as the
        /// watcher's filter, so only events for this one file arrive.
        /// </summary>
        public const string PreviewFileName = "VelnoZas.xml";

        private const string NotInitialized = "PreviewCollections not initialized";
        /// <summary>
        /// Serializes access to the shared timer field, so concurrent event handlers and Dispose do
        /// not race on creating, restarting or disposing it.
        /// </summary>
        private static readonly SemaphoreSlim TimerLock = new SemaphoreSlim(1);
        /// <summary>
        /// Quiet period: each new file event restarts this one-second countdown, so the reload
        /// fires only after events stop for that long.
        /// </summary>
        private static readonly TimeSpan WaitTimeAfterFileChange = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Null until Init; the public accessors turn null into InvalidOperationException.
        /// </summary>
        private static SharedObjectCollection<PreviewClass>? previews;
        private static DimmingCurveCollection? dimmingCurves;
        private static ShapeCollection? shapes;
        private static PreviewTags? tags;

        /// <summary>
        /// Created lazily by the first file event and reused afterwards; Dispose stops it and sets
        /// it back to null.
        /// </summary>
        private static System.Timers.Timer? timer;
        private static ILogger? logger;




        /// <summary>
        /// Builds every collection fresh and loads shapes and dimming curves synchronously; the
        /// previews collection is created here but not loaded. When the previews directory is
        /// unknown, FileName stays unset and CreateWatcher will later throw. Calling it again
        /// replaces all collections.
        /// </summary>
        public static void Init()
        {
            logger = ZenriVel.DotNetShared.Global.LogFactory.CreateLogger("PreviewCollections");
            string? path = LORPath.GetDirectory(PathIds.Previews);

            previews = new SharedObjectCollection<PreviewClass>(logger);
            if (path != null)
                previews.FileName = System.IO.Path.Combine(path, PreviewFileName);
            dimmingCurves = new DimmingCurveCollection();
            shapes = new ShapeCollection();
            tags = new PreviewTags();
            shapes.Load();
            string? dimmingCurvesDirectory = LORPath.GetDirectory(PathIds.DimmingCurve);
            dimmingCurves.Load(dimmingCurvesDirectory);
            // Set last, so it becomes true only after both loads have returned without throwing.
            IsInitialized = true;
        }


        public static bool IsInitialized { get; private set; } = false;

        public static SharedObjectCollection<PreviewClass> Previews => previews ?? throw new InvalidOperationException(NotInitialized);

        public static DimmingCurveCollection DimmingCurves => dimmingCurves ?? throw new InvalidOperationException(NotInitialized);

        public static ShapeCollection Shapes => shapes ?? throw new InvalidOperationException(NotInitialized);

        public static PreviewTags PreviewTags => tags ?? throw new InvalidOperationException(NotInitialized);

        /// <summary>
        /// True when at least one preview has any props; an empty collection gives false.
        /// </summary>
        public static bool PropsExist =>
            (previews ?? throw new InvalidOperationException(NotInitialized)).Any(p => p.Props.Count > 0);

        public static System.IO.FileSystemWatcher? Watcher { get; set; }

        public static void Save(LORResult? result)
        {
            // The field is read once so the null check and the save act on the same instance.
            var previewsCopy = previews;
            if (previewsCopy == null)
                throw new InvalidOperationException(NotInitialized);
            FileSystemWatcher? watcher = Watcher;
            if (watcher != null)
            {
                var enabled = watcher.EnableRaisingEvents;
                // Stops raising events while saving so our own write does not trigger a reload;
                // the earlier enabled state is restored afterwards, not forced on, even if Save
                // throws.
                watcher.EnableRaisingEvents = false;
                try
                {
                    previewsCopy.Save(result);
                }
                finally
                {
                    watcher.EnableRaisingEvents = enabled;
                }
            }
            else
                previewsCopy.Save(result);
        }

        /// <summary>
        /// Scans the whole file and builds a preview from every start element named with the
        /// collection's XML tag; when several match, the last one wins. Returns null when none
        /// match, and the result is not added to Previews.
        /// </summary>
        public static PreviewClass? OpenPreviewImportFile(string filename)
        {
            var previewsCopy = previews;
            if (previewsCopy == null)
                throw new InvalidOperationException(NotInitialized);

            PreviewClass? item = null;
            using (XmlReader reader = XmlReader.Create(filename))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement() &&
                        reader.Name == previewsCopy.XmlTag)
                    {
                        // The subtree reader confines attribute reading to this element, and
                        // disposing it leaves the outer reader at the element's end so the scan
                        // continues after it.
                        using (XmlReader subTreeReader = reader.ReadSubtree())
                        {
                            subTreeReader.MoveToContent();
                            item = new PreviewClass(subTreeReader.GetAttribute("id"));
                            item.ReadXmlAttributes(subTreeReader, PreviewClass.XmlProperties);
                        }
                    }
                }
            }
            // Init runs once, on the final surviving item, after the file has been closed.
            item?.Init();
            return item;
        }

        /// <summary>
        /// Debounce: Stop then Start resets the countdown, so events at 0 ms and 600 ms make the
        /// reload fire at about 1600 ms. AutoReset false makes each countdown fire once.
        /// </summary>
        static async Task ProcessWatcherEventAsync()
        {
            await TimerLock.WaitAsync();
            if (timer == null)
            {
                timer = new System.Timers.Timer(WaitTimeAfterFileChange)
                {
                    AutoReset = false
                };
                timer.Elapsed += Timer_Elapsed;
            }
            timer.Stop();
            timer.Start();
            TimerLock.Release();
        }

        /// <summary>
        /// Runs on a timer thread once the quiet period has passed. Events are unhooked during the
        /// reload so file changes it causes are not queued as new reloads, then hooked back up
        /// afterwards.
        /// </summary>
        private static async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (previews == null)
                return;

            DisconnectEvents();
            await previews.ReloadIfChangedAsync(null, CancellationToken.None);

            ConnectEvents();
        }




        /// <summary>
        /// Both handlers only log and then forward to the shared debounce; the change type is used
        /// for nothing beyond the log line.
        /// </summary>
        private static async void PreviewWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            logger?.LogInformation("{Method}: {ChangeType} {FileName}", nameof(PreviewWatcher_Changed), e.ChangeType, e.FullPath);

            await ProcessWatcherEventAsync();
        }

        private static async void PreviewWatcher_Created(object sender, FileSystemEventArgs e)
        {
            logger?.LogInformation("{Method}: {ChangeType} {FileName}", nameof(PreviewWatcher_Created), e.ChangeType, e.FullPath);

            await ProcessWatcherEventAsync();
        }




        /// <summary>
        /// Requires Init with a known previews directory, or it throws. The watcher covers the
        /// file's directory, filtered to the preview file name, and a failure while creating it is
        /// logged rather than thrown.
        /// </summary>
        public static void CreateWatcher()
        {
            if (previews == null || string.IsNullOrEmpty(previews.FileName))
                throw new InvalidOperationException(NotInitialized);
            string? dir = Path.GetDirectoryName(previews.FileName!);
            if (dir == null)
                return;
            try
            {
                Watcher = new FileSystemWatcher
                {
                    Path = dir,
                    Filter = PreviewFileName,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                                 | NotifyFilters.Attributes | NotifyFilters.Size
                                 | NotifyFilters.LastWrite | NotifyFilters.LastAccess
                                 | NotifyFilters.CreationTime | NotifyFilters.Security,
                    EnableRaisingEvents = true
                };
                ConnectEvents();
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Unable to create preview file watcher");
            }
        }

        /// <summary>
        /// Unhooks and disposes the watcher first so no new event can restart the timer, then stops
        /// and disposes the timer under the lock. The collections stay usable afterwards.
        /// </summary>
        public static void Dispose()
        {
            if (Watcher != null)
            {
                DisconnectEvents();
                Watcher.Dispose();
                Watcher = null;
            }

            TimerLock.Wait();
            if (timer != null)
            {
                timer.Elapsed -= Timer_Elapsed;
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            TimerLock.Release();
        }

        /// <summary>
        /// Connect and Disconnect must stay paired, because adding the same handler twice would run
        /// it twice for each event.
        /// </summary>
        private static void ConnectEvents()
        {
            if (Watcher != null)
            {
                Watcher.Changed += PreviewWatcher_Changed;
                Watcher.Created += PreviewWatcher_Created;
            }
        }

        private static void DisconnectEvents()
        {
            if (Watcher != null)
            {
                Watcher.Changed -= PreviewWatcher_Changed;
                Watcher.Created -= PreviewWatcher_Created;
            }
        }
    }
}
