/*
 * Reports the state of a SharePoint add-in instance. The status and the app instance are fetched
 * lazily through LoadStatus on first read, and the query methods test the status against the error
 * and in-process code sets. HasErrors, IsInstallationFinished and GetError all read Status, and
 * HasErrors may also read App, so any of them can trigger the load. GetError turns the error
 * details into a readable report.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;

namespace zenririx.CSOM.SharePointAddin
{
    public partial class AppInstallationStatusProvider
    {
        private AppInstance app;
        private Guid appInstanceId;
        private ClientObjectList<AppInstanceErrorDetails> errors;
        /// <summary>
        /// Nullable so that "no value" means "not yet loaded"; Status calls LoadStatus while it is
        /// empty.
        /// </summary>
        private AppInstanceStatus? status;
        private readonly AppInstanceStatus[] errorStatusCodes;
        private readonly AppInstanceStatus[] inProcessStatusCodes;
        private ClientContext context;

        public AppInstance App
        {
            get
            {
                // Loaded on first read. A value given through the setter stops the getter from
                // loading.
                if (this.app == null)
                {
                    this.LoadStatus();
                }
                return this.app;
            }
            set
            {
                this.app = value;
            }
        }

        public Guid AppInstanceId
        {
            get
            {
                return this.appInstanceId;
            }
        }

        private void SetAppInstanceId(Guid s)
        {
            this.appInstanceId = s;
        }

        protected ClientObjectList<AppInstanceErrorDetails> Errors
        {
            get
            {
                return this.errors;
            }
            set
            {
                this.errors = value;
            }
        }

        public AppInstanceStatus Status
        {
            get
            {
                if (!this.status.HasValue)
                {
                    this.LoadStatus();
                }
                // If LoadStatus leaves status unset, reading Value throws
                // InvalidOperationException.
                return this.status.Value;
            }
        }

        private void SetStatus(AppInstanceStatus s)
        {
            this.status = new AppInstanceStatus?(s);
        }

        protected AppInstanceStatus[] ErrorStatusCodes
        {
            get
            {
                return this.errorStatusCodes;
            }
        }

        protected AppInstanceStatus[] InProcessStatusCodes
        {
            get
            {
                return this.inProcessStatusCodes;
            }
        }

        public bool IsSuccessfullyInstalled()
        {
            return this.Status == AppInstanceStatus.Installed;
        }

        public bool IsInstallationFinished()
        {
            // Finished means installed or failed; any other status gives false.
            return this.IsSuccessfullyInstalled() || this.HasErrors();
        }

        public bool HasErrors()
        {
            // An error code in the status, or the app's own InError flag, counts as an error. The
            // flag is read only when the status is not an error code, and reading App may trigger
            // the load.
            return this.ErrorStatusCodes.Contains(this.Status) || this.App.InError;
        }

        public bool IsInProcess()
        {
            return this.InProcessStatusCodes.Contains(this.Status);
        }

        public string GetError()
        {
            if (this.HasErrors())
            {
                // Without error details, only the status is reported.
                if (this.Errors != null)
                {
                    var tuples = from l in this.Errors
                                 select new { l.ExceptionMessage, l.ErrorDetail };
                    string text = string.Empty;
                    foreach (var obj in tuples)
                    {
                        string str = text;
                        // Each detail adds one line. Two details give "m1 -> d1" and "m2 -> d2",
                        // each followed by a newline.
                        text = str + obj.ExceptionMessage + " -> " + obj.ErrorDetail + Environment.NewLine;
                    }
                    return string.Format("\n ================ \n ERROR STATUS:   {0} \n {1}", this.Status, text);
                }
                return string.Format("\n ================ \n ERROR STATUS:   {0}", this.Status);
            }
            // When there are no errors the result is an empty string, not null.
            return string.Empty;
        }
    }
}
