/*
 * Extends a document record with the device-side view of a learning module: when its downloaded
 * copy was last changed locally, when it was last opened, whether it is starred, and its library
 * state. Setters for the local dates and the state raise change events only when the value
 * differs. Synchronize copies server metadata in and marks the module Updateable when the
 * repository copy is newer.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyvator.qdex.Core.Library
{
    public class QLearningModule : QDocumentRecord
    {
        DateTime? localDateModified;
        DateTime? dateLastOpened;
        QLibraryState libraryState;

        public event EventHandler<QLibraryStateChangedEventArgs> OnLibraryStateChanged;
        public event EventHandler<QDateChangedEventArgs> OnLocalDateModifiedChanged;
        public event EventHandler<QDateChangedEventArgs> OnDateLastOpenedChanged;

        protected override void CoverImageChanged(string coverImageUrl)
        {
            base.CoverImageChanged(coverImageUrl);
        }

        public QLearningModule() : base() { }

        /// <summary>
        /// Copies metadata through Synchronize first; the bundle and cover URLs are taken here
        /// because Synchronize does not copy them.
        /// </summary>
        public QLearningModule(QDocumentRecord module) : base()
        {
            Synchronize(module);
            BundleUrl = module.BundleUrl;
            CoverImageUrl = module.CoverImageUrl;
        }

        ///<inheritdoc/>
        [JsonProperty("local_date_modified", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(IsoDateTimeConverter))]
        public DateTime? LocalDateModified
        {
            get { return localDateModified; }
            set
            {
                // Fires only on an actual change and passes both old and new values; setting the
                // same date twice raises nothing.
                if (localDateModified != value)
                {
                    DateTime? oldValue = localDateModified;
                    localDateModified = value;
                    OnLocalDateModifiedChanged?.Invoke(this,
                        new QDateChangedEventArgs(oldValue, localDateModified));
                }
            }
        }

        [JsonProperty("date_last_opened", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(IsoDateTimeConverter))]
        public DateTime? DateLastOpened
        {
            get { return dateLastOpened; }
            set
            {
                if (dateLastOpened != value)
                {
                    DateTime? oldValue = dateLastOpened;
                    dateLastOpened = value;
                    OnDateLastOpenedChanged?.Invoke(this,
                        new QDateChangedEventArgs(oldValue, dateLastOpened));
                }
            }
        }

        ///<inheritdoc/>
        [JsonProperty("is_starred")]
        public bool IsStarred { get; set; }

        ///<inheritdoc/>
        [JsonIgnore]
        public bool IsDownloaded => LocalDateModified != null && BundleUrl != null;

        ///<inheritdoc/>
        [JsonIgnore]
        public QLibraryState LibraryState
        {
            // Demo flags override the stored state, with embedded checked first; once both flags
            // are false, the stored value is returned again.
            get
            {
                if (IsDemoEmbedded)
                {
                    return QLibraryState.DemoEmbedded;
                }
                if (IsDemoUndownloadable)
                {
                    return QLibraryState.DemoUndownloadable;
                }
                else
                {
                    return libraryState;
                }
            }
            set
            {
                // Compares against the stored field rather than the getter, so a demo module still
                // records and announces a state change.
                if (libraryState != value)
                {
                    QLibraryState oldState = libraryState;
                    libraryState = value;
                    Debug.WriteLine($"Module Transitioned: `{Title}` from {oldState} to {libraryState}");
                    OnLibraryStateChanged?.Invoke(this,
                        new QLibraryStateChangedEventArgs(this, oldState, libraryState));
                }
            }
        }

        ///<inheritdoc/>
        // A downloaded module has an update when the repository's modification date is newer than
        // that of the copy on the device.
        [JsonIgnore]
        public bool IsUpdateAvailable => IsDownloaded && DateModified > LocalDateModified;

        ///<inheritdoc/>
        public void Synchronize(QDocumentRecord module)
        {
            if (module != null)
            {
                Abstract = module.Abstract;
                AccessLevel = module.AccessLevel;
                Author = module.Author;
                DateModified = module.DateModified;
                DatePublished = module.DatePublished;
                ID = module.ID;
                Institution = module.Institution;
                Title = module.Title;
                IsDemoEmbedded = module.IsDemoEmbedded;
                IsDemoUndownloadable = module.IsDemoUndownloadable;
            }
            // Runs even when module is null, and a module being processed keeps its state; the
            // nullable comparison in IsUpdateAvailable is false when LocalDateModified is null,
            // which IsDownloaded already excludes.
            if (LibraryState != QLibraryState.Processing && IsUpdateAvailable)
            {
                LibraryState = QLibraryState.Updateable;
            }
        }

        /// <summary>
        /// Derives a state from dates and URL alone, ignoring the stored state and the demo flags:
        /// a newer repository copy gives Updateable, any local copy gives Downloaded, and otherwise
        /// the result is Downloadable.
        /// </summary>
        public QLibraryState GetCachedLibraryState()
        {
            if (IsUpdateAvailable)
            {
                return QLibraryState.Updateable;
            }
            else if (IsDownloaded)
            {
                return QLibraryState.Downloaded;
            }
            else
            {
                return QLibraryState.Downloadable;
            }
        }
    }
}
