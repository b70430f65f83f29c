/*
 * Base for data sources backed by a local file, polled on the base-class timer. onLoop reads the
 * configured URI and hands a non-file URI to OnUriChanged on every tick. For a file URI it calls
 * OnFileChanged only when the path differs from the last one or the file's UTC write time changed.
 * A missing file is skipped without updating the stored state. SetCallback runs one poll right
 * after registering, so the first load doesn't wait a full interval.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Timers;

namespace NortaRix
{
    public abstract class NortaRixDataSourceFileChange : NortaRixDataSourceBase, IDisposable
    {

        private DateTime fileLastWriteTime = default;
        protected string filePath;

        public NortaRixDataSourceFileChange(int loopTimeMS)
        {
            this.loopTimeMS = loopTimeMS;
        }
        public override void SetCallback(NortaRixDataSourceEventHandler callback)
        {
            base.SetCallback(callback);
            if (callback != null)
            {
                onLoop();
            }
        }

        public override void onLoop()
        {
            Uri uri = GetUri();

            if (uri == null)
            {
                return;
            }
            if (uri.IsFile == false)
            {
                OnUriChanged(uri);
                return;
            }

            var path = uri.LocalPath;
            if (File.Exists(path) == false)
            {
                return;
            }
            var tmpTime = File.GetLastWriteTimeUtc(path);
            var isUriChanged = this.filePath != path;
            if ((isUriChanged || this.fileLastWriteTime != tmpTime) == false)
            {
                return;
            }

            this.filePath = path;
            this.fileLastWriteTime = tmpTime;
            OnFileChanged(isUriChanged, filePath);
        }

        protected abstract void OnUriChanged(Uri uri);
        protected abstract void OnFileChanged(bool isUriChanged , string path);
       
        public void Dispose()
        {
            // Stops the poll timer and drops the callback, as SetCallback(null) does.
            SetCallback(null);
        }
        /// <summary>
        /// Resetting the stored time makes the next poll treat the file as changed and call
        /// OnFileChanged again.
        /// </summary>
        protected void SetFileChange()
        {
            fileLastWriteTime = default;
        }

    }
}
