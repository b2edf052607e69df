/*
 * Sends error reports as JSON to an incident web service and reads back a stack trace hash, an
 * issue key and known solutions in German and English. The static constructor loads the service
 * address, default reporter and send mode from the global settings, and the settings Changed event
 * keeps them current. SetReporter and SetReporterToDefault choose the reporter that the short
 * static ReportError overloads fill in; those overloads add the cached version strings and the
 * current send mode and end in one blocking POST. An instance captures the same data when it is
 * built, runs that POST on a pool thread and raises a response or exception event, marshalled to
 * its parent control's thread when needed. When a request fails, both the POST and the GET lookup
 * ask MekmGlobalHttp for a new service address, retry once, and save the address to the settings
 * if the retry works.
 */
using MekmGlobals;
using MekmGlobals.IO;
using MekmTranslator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RENVATIX;

namespace MekmError {
    /// <summary>
    /// Static members form the blocking API and share the service address and reporter state, while
    /// each instance carries one queued report for the pool-thread path.
    /// </summary>
    public class MekmErrorApi : TransObject {
        /// <summary>
        /// Event data for ReportErrorResponse, holding the solution text that ReportErrorCallback
        /// picked for the current UI language.
        /// </summary>
        public class ReportErrorEventArgs : EventArgs {
            public string Sollution;
            public ReportErrorEventArgs(string sollution) {
                this.Sollution = sollution;
            }
        }
        /// <summary>
        /// Event data for ReportErrorException, holding whatever the queued report threw, including
        /// MekmErrorProxyRequiredException and MekmErrorApiException.
        /// </summary>
        public class ReportErrorExceptionEventArgs : EventArgs {
            public Exception Ex;
            public ReportErrorExceptionEventArgs(Exception ex) {
                this.Ex = ex;
            }
        }

        /// <summary>
        /// The static constructor replaces this with the settings value and adds a trailing slash,
        /// and GetNewIncidentApiDir can rewrite it by ref after a failed request.
        /// </summary>
        public static string ApiUri = "http://incident.example/api/";
        /// <summary>
        /// Built again on every read, so it follows any change to ApiUri; GetError appends "/" and
        /// a hash to it for lookups.
        /// </summary>
        private static string ApiUriExceptionreport { get { return MekmErrorApi.ApiUri + "exceptionreport"; } }
        /// <summary>
        /// Off or Ask sends nothing. Anonymous sends with an empty reporter. Named also lets
        /// SetReporter override the name and email.
        /// </summary>
        private static MekmGlobalSettings.AutoSendErrorMailTypes ApiEnabled = MekmGlobalSettings.AutoSendErrorMailTypes.Off;

        #region Reporter Informations

        /// <summary>
        /// These three are computed once when the type initialises, before the static constructor
        /// body runs, so later file or system changes are not seen.
        /// </summary>
        private static string _osVersion = System.Environment.OSVersion.VersionString;
        private static string _mekmVersion = GetMekmFileVersion(Application.ExecutablePath);
        private static string _driverVersion = GetFileVersion(System.IO.Path.Combine(Application.StartupPath, "OBRELIA.Obdario.NetManager.dll"));

        /// <summary>
        /// Filled from the global settings and refreshed on each settings change.
        /// </summary>
        private static string DefaultReporterName = "";
        private static string DefaultReporterEmail = "";
        /// <summary>
        /// Stays true until SetReporter stores a custom reporter in Named mode, and while it is
        /// true a settings change applies the new defaults.
        /// </summary>
        private static bool IsDefaultReporter = true;
        /// <summary>
        /// Read by the short ReportError overloads and copied by the instance constructors that do
        /// not take a reporter.
        /// </summary>
        private static string _actualReporterName = "";
        private static string _actualReporterEmail = "";

        public static string ActualReporterName {
            get { return MekmErrorApi._actualReporterName; }
        }
        public static string ActualReporterEmail {
            get { return MekmErrorApi._actualReporterEmail; }
        }

        public static MekmGlobalSettings.AutoSendErrorMailTypes GetApiEnabled() {
            return MekmErrorApi.ApiEnabled;
        }

        private static string GetMekmFileVersion(string filename) {
            if (System.IO.File.Exists(filename)) {
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filename);

                System.Text.StringBuilder result = new System.Text.StringBuilder();

                if (fileVersionInfo.ProductMajorPart >= 10 && fileVersionInfo.ProductMajorPart <= 99) {
                    result.Append("20");
                }

                result.Append(fileVersionInfo.ProductMajorPart.ToString());

                if (fileVersionInfo.ProductMinorPart != 0) {
                    result.Append(".");
                    result.Append(fileVersionInfo.ProductMinorPart.ToString());
                }

                if (fileVersionInfo.ProductBuildPart != 0) {
                    result.Append(" SR");
                    result.Append(fileVersionInfo.ProductBuildPart.ToString());
                }

                if (fileVersionInfo.ProductPrivatePart != 0) {
                    result.Append(" (");
                    result.Append(fileVersionInfo.ProductPrivatePart.ToString());
                    result.Append(")");
                }

                return result.ToString();
            } else {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Returns the raw FileVersion text, unlike GetMekmFileVersion, which reformats the product
        /// version.
        /// </summary>
        private static string GetFileVersion(string filename) {
            if (System.IO.File.Exists(filename)) {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(filename).FileVersion;
            } else {
                return "0.0.0.0";
            }
        }

        public static string OSVersion {
            get { return MekmErrorApi._osVersion; }
        }
        public static string MekmVersion {
            get { return MekmErrorApi._mekmVersion; }
        }
        public static string DriverVersion {
            get { return MekmErrorApi._driverVersion; }
        }

        #endregion Reporter Informations

        /// <summary>
        /// Source root taken from a file path in the current stack trace; it stays null when no
        /// frame shows this file's path, and UniformStacktrace then leaves paths unchanged.
        /// </summary>
        private static string SourcePath = null;

        static MekmErrorApi() {
            // Find the path to the sources
            foreach (string st in System.Environment.StackTrace.Split(new char[] { '\r', '\n' })) {
                // Only frames with file information carry this path, and the match ignores case.
                if (st.ToLower().Contains("\\mekmerror\\mekmerrorapi.cs")) {
                    int pos = st.IndexOf(":\\");
                    if (pos > 0) {
                        string sp = st.Substring(pos - 1);

                        // The first colon after the drive starts ":line", so cutting the
                        // 25-character relative path before it leaves the root; in the example,
                        // pos is 32 and SourcePath becomes "D:\src\".
                        pos = sp.IndexOf(':', 2);
                        if (pos > 0) {
                            SourcePath = sp.Substring(0, pos - "mekmerror\\mekmerrorapi.cs".Length);
                        }
                    }
                }
            }

            Console.WriteLine("MekmErrorApi static Constructor");

            // The settings value overrides the field's initial value, and the trailing slash lets
            // ApiUriExceptionreport append the endpoint name directly.
            MekmErrorApi.ApiUri = MekmGlobalSettings.GlobalSettings.AutoSendErrorApi;
            if (!MekmErrorApi.ApiUri.EndsWith("/")) {
                MekmErrorApi.ApiUri += "/";
            }
            MekmErrorApi.DefaultReporterName = MekmGlobalSettings.GlobalSettings.AutoSendErrorName;
            MekmErrorApi.DefaultReporterEmail = MekmGlobalSettings.GlobalSettings.AutoSendErrorEmail;
            MekmErrorApi.ApiEnabled = MekmGlobalSettings.GlobalSettings.AutoSendError;

            // From now on, settings changes reach the defaults and send mode through
            // MekmGlobalSettings_Changed.
            MekmGlobalSettings.Changed += new EventHandler(MekmGlobalSettings_Changed);
        }

        public static void PreTranslate() {
            TransObject.PreTranslateEnum(typeof(ApiErrorTypes));
        }


        /// <summary>
        /// Expects the sender to be the changed MekmGlobalSettings. A custom reporter from
        /// SetReporter survives the change; otherwise the new defaults apply at once under the new
        /// send mode.
        /// </summary>
        private static void MekmGlobalSettings_Changed(object sender, EventArgs e) {
            MekmGlobalSettings settings = sender as MekmGlobalSettings;

            DefaultReporterName = settings.AutoSendErrorName;
            DefaultReporterEmail = settings.AutoSendErrorEmail;
            MekmErrorApi.ApiEnabled = settings.AutoSendError;
            if (MekmErrorApi.IsDefaultReporter) { SetReporterToDefault(); }
        }

        /// <summary>
        /// A known company passed in is returned unchanged; for any other value, the marker with
        /// the lower index in the stack trace wins. Example: "\OBRELIA." at 120 and "\TALBENOR\" at
        /// 400 gives OBRELIA. A null trace or an exception gives unknown.
        /// </summary>
        public static SourceCompanyTypes GetSourceCompanyTypes(SourceCompanyTypes sourceCompany, string StackTrace) {
            try {
                switch (sourceCompany) {
                    case SourceCompanyTypes.TALBENOR:
                        return SourceCompanyTypes.TALBENOR;
                    case SourceCompanyTypes.OBRELIA:
                        return SourceCompanyTypes.OBRELIA;
                    default:
                        if (StackTrace == null) { return SourceCompanyTypes.unknown; }

                        int OBRELIA = StackTrace.IndexOf("\\OBRELIA.");
                        int TALBENOR = StackTrace.IndexOf("\\TALBENOR\\");

                        // IndexOf gives -1 for a missing marker, so when only one marker is found,
                        // that one decides.
                        if ((OBRELIA < 0) && (TALBENOR < 0)) { return SourceCompanyTypes.unknown; }
                        else if (OBRELIA < 0) { return SourceCompanyTypes.TALBENOR; }
                        else if (TALBENOR < 0) { return SourceCompanyTypes.OBRELIA; }
                        else if (OBRELIA < TALBENOR) { return SourceCompanyTypes.OBRELIA; }
                        else if (TALBENOR < OBRELIA) { return SourceCompanyTypes.TALBENOR; }
                        else {
                            return SourceCompanyTypes.unknown;
                        }
                }
            } catch {
                return SourceCompanyTypes.unknown;
            }
        }

        public static void SetReporterToDefault() {
            //can't set when autoSendErrorMail = Off, Ask, Anonymous
            if (MekmErrorApi.ApiEnabled <= MekmGlobalSettings.AutoSendErrorMailTypes.Anonymous) {
                _actualReporterName = "";
                _actualReporterEmail = "";
            } else {
                _actualReporterName = DefaultReporterName;
                _actualReporterEmail = DefaultReporterEmail;
            }
            IsDefaultReporter = true;
        }

        /// <summary>
        /// Outside Named mode, the given values are ignored and the reporter falls back to the
        /// defaults with IsDefaultReporter true.
        /// </summary>
        public static void SetReporter(string reporterName, string reporterEmail) {
            // Only Named accepts a custom reporter. Every other value falls back to the
            // defaults.
            if (ApiEnabled == MekmGlobalSettings.AutoSendErrorMailTypes.Named) {
                MekmErrorApi._actualReporterName = reporterName;
                MekmErrorApi._actualReporterEmail = reporterEmail;
                MekmErrorApi.IsDefaultReporter = false;
            } else {
                SetReporterToDefault();
            }
        }

        /// <summary>
        /// ex.ToString() supplies the stack trace text. The message joins the whole inner chain and
        /// gets the source name in brackets, e.g. "[Import] Load failed &gt;&gt; File missing".
        /// </summary>
        public static string[] ReportError(Exception ex, int count, ApiErrorTypes apiErrorType, string sourcename, SourceCompanyTypes sourceCompany) {
            if (sourcename != "") {
                return ReportError(ex.ToString(), "[" + sourcename + "] " + GetExceptionMessage(ex), count, apiErrorType, sourceCompany);
            } else {
                return ReportError(ex.ToString(), GetExceptionMessage(ex), count, apiErrorType, sourceCompany);
            }
        }

        /// <summary>
        /// The overloads from here fill in, in turn, the current reporter, the cached versions and
        /// the current send mode, each read at call time.
        /// </summary>
        public static string[] ReportError(string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany) {
            return ReportError(stackTrace, message, count, apiErrorType, sourceCompany, MekmErrorApi._actualReporterName, MekmErrorApi._actualReporterEmail);
        }
        public static string[] ReportError(string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string reporterName, string reporterEmail) {
            return ReportError(stackTrace, message, count, apiErrorType, sourceCompany, MekmErrorApi._mekmVersion, MekmErrorApi._driverVersion, MekmErrorApi._osVersion, reporterName, reporterEmail);
        }
        public static string[] ReportError(string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string mekmVersion, string driverVersion, string osVersion, string reporterName, string reporterEmail) {
            return ReportError(stackTrace, message, count, apiErrorType, sourceCompany, mekmVersion, driverVersion, osVersion, reporterName, reporterEmail, MekmErrorApi.ApiEnabled);
        }
        /// <summary>
        /// This is the blocking entry point, so it passes Async false and a failing address search
        /// uses RemoteRepeat.
        /// </summary>
        public static string[] ReportError(string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string mekmVersion, string driverVersion, string osVersion, string reporterName, string reporterEmail, MekmGlobalSettings.AutoSendErrorMailTypes ApiEnabled) {
            return ReportErrorAsync(false, stackTrace, message, count, apiErrorType, sourceCompany, mekmVersion, driverVersion, osVersion, reporterName, reporterEmail, ApiEnabled);
        }

        /// <summary>
        /// This call blocks despite its name. Async only selects the proxy search type, and it is
        /// true when called from the pool thread. Returns null for ApiEnabled Off or Ask. Otherwise
        /// returns [StacktraceHash, German solution, English solution, IssueKey], with missing
        /// fields as "". Failures throw MekmErrorProxyRequiredException or MekmErrorApiException.
        /// </summary>
        public static string[] ReportErrorAsync(bool Async, string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string mekmVersion, string driverVersion, string osVersion, string reporterName, string reporterEmail, MekmGlobalSettings.AutoSendErrorMailTypes ApiEnabled) {
            // Relies on enum order, so this one comparison covers both Off and Ask.
            if (ApiEnabled <= MekmGlobalSettings.AutoSendErrorMailTypes.Ask) {
                return null;
            }

            // The summary starts with a company and type prefix. For example, TALBENOR with
            // CriticalError gives "M-CE: ". Unlisted values add no prefix.
            StringBuilder sbMessage = new StringBuilder();
            switch (sourceCompany) {
                case SourceCompanyTypes.TALBENOR:
                    sbMessage.Append("M-");
                    break;
                case SourceCompanyTypes.OBRELIA:
                    sbMessage.Append("D-");
                    break;
                default:
                    break;
            }
            switch (apiErrorType) {
                case ApiErrorTypes.ErrorBox:
                    sbMessage.Append("EB: ");
                    break;
                case ApiErrorTypes.Error:
                    sbMessage.Append("E: ");
                    break;
                case ApiErrorTypes.DriverError:
                    sbMessage.Append("DE: ");
                    break;
                case ApiErrorTypes.CriticalError:
                    sbMessage.Append("CE: ");
                    break;
                case ApiErrorTypes.DriverCriticalError:
                    sbMessage.Append("CDE: ");
                    break;
                case ApiErrorTypes.GlobalCriticalError:
                    sbMessage.Append("XXX: ");
                    break;
                case ApiErrorTypes.ErrorInError:
                    sbMessage.Append("EIE: ");
                    break;
            }
            // Flattens the message to one line. Each line ending becomes "\n", the two passes
            // merge runs of up to four newlines into one, and each remaining newline becomes " >>
            // ". Example: "A\r\n\r\nB" gives "A >> B".
            sbMessage.Append(message
                .Replace("\r\n", "\n")
                .Replace("\r", "\n")
                .Replace("\n\n", "\n")
                .Replace("\n\n", "\n")
                .Replace("\n", " >> "));

            // Renaming these anonymous properties changes the JSON keys that are sent.
            // SourceCompany unknown goes out as an empty string, and ReportDate is local time.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new {
                Protokoll = Application.ProductName,
                MekmVersion = mekmVersion,
                DriverVersion = driverVersion,
                OSVersion = osVersion,
                Count = count,
                Type = apiErrorType.ToString(),
                SourceCompany = (sourceCompany == SourceCompanyTypes.unknown ? "" : sourceCompany.ToString()),
                ReporterName = reporterName,
                ReporterEmail = reporterEmail,
                ReportDate = DateTime.Now,
                Message = sbMessage.ToString(),
                Stacktrace = UniformStacktrace(stackTrace)
            });

            JObject jsonResult;
            // Declared outside the try so that a reply that arrived but failed to parse can still
            // be attached as LastResponse.
            string response = "";

            try {
                using (WebClient client = new WebClient()) {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    if (MekmGlobalHttp.UseGlobalProxy)
                        client.Proxy = MekmGlobalHttp.GlobalProxy;
                    // UploadString throws on a non-success HTTP status, and JObject.Parse throws
                    // on a non-object reply; both lead to the address search below.
                    response = client.UploadString(ApiUriExceptionreport, "POST", json);
                    jsonResult = JObject.Parse(response);
                }
            } catch (Exception ex) {
                // Keeps the first attempt's reply, because the retry overwrites response before
                // the exception is built.
                String lastResponse = response;
                
                // May rewrite the shared ApiUri through ref. Success and NoNewDir both lead to
                // exactly one retry against whatever address ApiUri now holds.
                switch (MekmGlobalHttp.GetNewIncidentApiDir(null, Async ? MekmGlobalHttp.MekmGlobalHttpProxySearchType.Silent : MekmGlobalHttp.MekmGlobalHttpProxySearchType.RemoteRepeat, ref MekmErrorApi.ApiUri)) {
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.Success:
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.NoNewDir:
                            try {
                                using (WebClient client = new WebClient()) {
                                    client.Encoding = Encoding.UTF8;
                                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                                    if (MekmGlobalHttp.UseGlobalProxy)
                                        client.Proxy = MekmGlobalHttp.GlobalProxy;
                                    response = client.UploadString(ApiUriExceptionreport, "POST", json);
                                    jsonResult = JObject.Parse(response);
                                }
                            } catch {
                                // The retry failed, so the address is restored from the settings
                                // to avoid keeping a rejected one. The first failure and its reply
                                // are then thrown.
                                MekmErrorApi.ApiUri = MekmGlobalSettings.GlobalSettings.AutoSendErrorApi;
                                if (!MekmErrorApi.ApiUri.EndsWith("/")) {
                                    MekmErrorApi.ApiUri += "/";
                                }
                                throw new MekmErrorApiException(ex.Message, ex, lastResponse);
                            }
                            // The retry worked, so the address that answered is saved and later
                            // sends start with it.
                            MekmGlobalSettings.GlobalSettings.AutoSendErrorApi = MekmErrorApi.ApiUri;
                            MekmGlobalSettings.GlobalSettings.SaveSettings();
                        break;
                    // Both proxy outcomes become MekmErrorProxyRequiredException, which carries no
                    // message and no inner exception.
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.ProxyRequired:
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.ProxyFailed:
                        throw new MekmErrorProxyRequiredException();
                    default:
                        throw new MekmErrorApiException(ex.Message, ex, lastResponse);
                }
            }

            // Missing fields become "". Example: a reply {"StacktraceHash":"h","IssueKey":"K-1"}
            // gives ["h", "", "", "K-1"].
            string[] result = new string[4];
            result[0] = (jsonResult.GetValue("StacktraceHash") ?? "").ToString();
            result[1] = "";
            result[2] = "";
            result[3] = (jsonResult.GetValue("IssueKey") ?? "").ToString();

            // Reading the value as text and parsing it again works whether the service sends the
            // solutions as a nested object or as a JSON string.
            string KnownSolutions = (jsonResult.GetValue("KnownSolutions") ?? "").ToString();
            if (KnownSolutions != "") {
                JObject knownSolutions = JObject.Parse(KnownSolutions);
                result[1] = (knownSolutions.GetValue("de") ?? "").ToString();
                result[2] = (knownSolutions.GetValue("en") ?? "").ToString();
            }

            return result;
        }

        /// <summary>
        /// Masks per-connection ids and maps machine-specific source roots to one fixed root, so a
        /// trace does not depend on where it was built or run.
        /// </summary>
        private static string UniformStacktrace(string stacktrace) {
            string tempStacktrace = stacktrace;

            try {
                int pos = tempStacktrace.IndexOf("ClientConnectionId:");
                if (pos >= 0) {
                    // Takes the 36 characters after the marker and masks them only if they parse
                    // as a Guid. A failed parse or a trace too short for the cut leaves the text
                    // unchanged through the empty catch.
                    string guid = tempStacktrace.Substring(pos + "ClientConnectionId:".Length, "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".Length);
                    new Guid(guid); //Test if Guid
                    tempStacktrace = tempStacktrace.Substring(0, pos + "ClientConnectionId:".Length) + "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" + tempStacktrace.Substring(pos + "ClientConnectionId:".Length + "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".Length);
                }
            } catch { }

            // The underscore variants must be replaced before the plain root. Otherwise the root
            // would match first and leave the underscores behind. Without source paths in the
            // stack trace (no debug information) there is no root to map.
            if (SourcePath != null) {
                // Example: with SourcePath "C:\src\", the path "C:\src\__Tools\a.cs" maps to the
                // fixed root followed by "Tools\a.cs".
                tempStacktrace = tempStacktrace
                    .Replace(SourcePath + "__", "D:\\TALBENOR\\")
                    .Replace(SourcePath + "_", "D:\\TALBENOR\\")
                    .Replace(SourcePath, "D:\\TALBENOR\\");
            }
            return tempStacktrace.Replace("frmMain.cs", "frmMain2.cs");
        }

        /// <summary>
        /// Looks up a stored report by its hash with a GET and returns [hash, German solution,
        /// English solution]. The owner window goes to the address search, and a failed retry
        /// rethrows the first exception itself instead of wrapping it.
        /// </summary>
        public static string[] GetError(System.Windows.Forms.IWin32Window owner, string obreliaHash) {

            JObject jsonResult;
            string response = "";

            try {
                using (WebClient client = new WebClient()) {
                    client.Encoding = Encoding.UTF8;
                    if (MekmGlobalHttp.UseGlobalProxy)
                        client.Proxy = MekmGlobalHttp.GlobalProxy;
                    response = client.DownloadString(MekmErrorApi.ApiUriExceptionreport + "/" + obreliaHash);
                    jsonResult = JObject.Parse(response);
                }
            } catch (Exception ex) {
                String lastResponse = response;
                // Same recovery as in ReportErrorAsync, except that the search type is always
                // RemoteRepeat.
                switch (MekmGlobalHttp.GetNewIncidentApiDir(owner, MekmGlobalHttp.MekmGlobalHttpProxySearchType.RemoteRepeat, ref MekmErrorApi.ApiUri)) {
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.Success:
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.NoNewDir:
                            try {
                                using (WebClient client = new WebClient()) {
                                    client.Encoding = Encoding.UTF8;
                                    if (MekmGlobalHttp.UseGlobalProxy)
                                        client.Proxy = MekmGlobalHttp.GlobalProxy;
                                    response = client.DownloadString(MekmErrorApi.ApiUriExceptionreport + "/" + obreliaHash);
                                    jsonResult = JObject.Parse(response);
                                }
                            } catch {
                                MekmErrorApi.ApiUri = MekmGlobalSettings.GlobalSettings.AutoSendErrorApi;
                                if (!MekmErrorApi.ApiUri.EndsWith("/")) {
                                    MekmErrorApi.ApiUri += "/";
                                }
                                throw ex;
                            }
                            MekmGlobalSettings.GlobalSettings.AutoSendErrorApi = MekmErrorApi.ApiUri;
                            MekmGlobalSettings.GlobalSettings.SaveSettings();
                        break;
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.ProxyRequired:
                    case MekmGlobalHttp.NewGlobalMekmHttpDirResult.ProxyFailed:
                        throw new MekmErrorProxyRequiredException();
                    default:
                        throw new MekmErrorApiException(ex.Message, ex, lastResponse);
                }
            }

            // There is no issue key here; slot 0 returns the hash that was passed in.
            string[] result = new string[3];
            result[0] = obreliaHash;
            result[1] = "";
            result[2] = "";

            string knownSolution = (jsonResult.GetValue("KnownSolutions") ?? "").ToString();
            if (knownSolution != "") {
                JObject knownSolutions = JObject.Parse(knownSolution);
                result[1] = (knownSolutions.GetValue("de") ?? "").ToString();
                result[2] = (knownSolutions.GetValue("en") ?? "").ToString();
            }

            return result;
        }

        /// <summary>
        /// Joins messages from the outermost exception inward. Example: "Load failed" wrapping
        /// "File missing" gives "Load failed &gt;&gt; File missing"; a null ex gives "".
        /// </summary>
        private static string GetExceptionMessage(Exception ex) {
            StringBuilder s = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException) {
                if (s.Length > 0) {
                    s.Append(" >> ");
                }
                s.Append(e.Message);
            }
            return s.ToString();
        }

        #region Event and Delegate for Asynchronous ReportError()
        /// <summary>
        /// Each queued report raises at most one of these two events, and neither is raised when
        /// sending is off.
        /// </summary>
        public event EventHandler<ReportErrorEventArgs> ReportErrorResponse;
        public event EventHandler<ReportErrorExceptionEventArgs> ReportErrorException;

        /// <summary>
        /// The control whose thread receives the events when InvokeRequired says the callback runs
        /// elsewhere.
        /// </summary>
        private Control Parent;
        /// <summary>
        /// Snapshot of one report, taken in the constructor, so later reporter or settings changes
        /// do not reach a queued send.
        /// </summary>
        private string StackTrace, Message;
        private int Count;
        private ApiErrorTypes ApiErrorType;
        private SourceCompanyTypes SourceCompany;
        private string _MekmVersion, _DriverVersion, _OsVersion, _ReporterName, _ReporterEmail;
        private MekmGlobalSettings.AutoSendErrorMailTypes _ApiEnabled;

        /// <summary>
        /// Versions, reporter and send mode are copied from the static state at construction time.
        /// </summary>
        public MekmErrorApi(Control parent, string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany) {
            Parent = parent;
            StackTrace = stackTrace;
            Message = message;
            Count = count;
            ApiErrorType = apiErrorType;
            SourceCompany = sourceCompany;

            _MekmVersion = MekmVersion;
            _DriverVersion = DriverVersion;
            _OsVersion = OSVersion;
            _ReporterName = ActualReporterName;
            _ReporterEmail = ActualReporterEmail;
            _ApiEnabled = MekmErrorApi.ApiEnabled;
        }
        /// <summary>
        /// Uses the versions passed in, while reporter and send mode still come from the static
        /// state.
        /// </summary>
        public MekmErrorApi(Control parent, string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string mekmVersion, string driverVersion, string osVersion) {
            Parent = parent;
            StackTrace = stackTrace;
            Message = message;
            Count = count;
            ApiErrorType = apiErrorType;
            SourceCompany = sourceCompany;
            _MekmVersion = mekmVersion;
            _DriverVersion = driverVersion;
            _OsVersion = osVersion;
            _ReporterName = ActualReporterName;
            _ReporterEmail = ActualReporterEmail;
            _ApiEnabled = MekmErrorApi.ApiEnabled;
        }
        /// <summary>
        /// The ApiEnabled parameter hides the static field of the same name, so the mode passed in
        /// is the one stored.
        /// </summary>
        public MekmErrorApi(Control parent, string stackTrace, string message, int count, ApiErrorTypes apiErrorType, SourceCompanyTypes sourceCompany, string ReporterName, string ReporterEmail, MekmGlobalSettings.AutoSendErrorMailTypes ApiEnabled) {
            Parent = parent;
            StackTrace = stackTrace;
            Message = message;
            Count = count;
            ApiErrorType = apiErrorType;
            SourceCompany = sourceCompany;
            _MekmVersion = MekmVersion;
            _DriverVersion = DriverVersion;
            _OsVersion = OSVersion;
            _ReporterName = ReporterName;
            _ReporterEmail = ReporterEmail;
            _ApiEnabled = ApiEnabled;
        }

        /// <summary>
        /// Holds each queued instance until its callback has raised its event, or has found
        /// sending switched off.
        /// </summary>
        private static List<MekmErrorApi> ErrorApiList = new List<MekmErrorApi>();

        /// <summary>
        /// Returns at once, and the result arrives only through the events. The lock guards the
        /// static list, which pool-thread callbacks also change.
        /// </summary>
        public void ReportErrorAsync() {
            lock (ErrorApiList) ErrorApiList.Add(this); //because of HashCode in MekmGlobalError are the same for a match call, the older Object is replaced in the Dictionary and can be remove from the list
            ThreadPool.QueueUserWorkItem(ReportErrorCallback, this);
        }

        /// <summary>
        /// Runs on a pool thread, where state is this same instance.
        /// </summary>
        private void ReportErrorCallback(object state) {
            string solution;
            try {
                string[] result = ReportErrorAsync(true, StackTrace, Message, Count, ApiErrorType, SourceCompany, _MekmVersion, _DriverVersion, _OsVersion, _ReporterName, _ReporterEmail, _ApiEnabled);
                if (result == null) {
                    // Sending is switched off (ApiEnabled Off or Ask): there is no response to raise.
                    solution = null;
                } else if (MekmLanguages.LanguageID == "de") {
                    solution = result[1];
                } else {
                    solution = result[2];
                }
            } catch (Exception ex) {
                // Any failure goes to the exception event and leaves solution null, so the
                // response event is not raised.
                OnErrorException(ex);
                solution = null;
            }
            if (solution != null) OnErrorResponse(solution);
            // The instance is removed only after its event has run, and failures here are
            // swallowed.
            try {
                lock (ErrorApiList) ErrorApiList.Remove(state as MekmErrorApi);
            } catch { }
        }

        /// <summary>
        /// Off the UI thread, Invoke blocks the pool thread until the handlers finish on the
        /// control's thread. If the parent is disposed, the event is dropped.
        /// </summary>
        private void OnErrorResponse(string sollution) {
            if (ReportErrorResponse != null) {
                try {
                    if (Parent.InvokeRequired) {
                        Parent.Invoke(ReportErrorResponse, new object[] { this, new ReportErrorEventArgs(sollution) });
                    } else {
                        this.ReportErrorResponse(this, new ReportErrorEventArgs(sollution));
                    }
                } catch (ObjectDisposedException) {
                }
            }
        }

        /// <summary>
        /// Uses the same marshalling and disposed-parent handling as OnErrorResponse.
        /// </summary>
        private void OnErrorException(Exception ex) {
            if (ReportErrorException != null) {
                try {
                    if (Parent.InvokeRequired) {
                        Parent.Invoke(ReportErrorException, new object[] { this, new ReportErrorExceptionEventArgs(ex) });
                    } else {
                        this.ReportErrorException(this, new ReportErrorExceptionEventArgs(ex));
                    }
                } catch (ObjectDisposedException) {
                }
            }
        }

        #endregion Event and Delegate for Asynchronous ReportError()

    }
}
