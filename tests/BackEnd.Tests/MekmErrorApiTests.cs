using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using IncidentServiceStandIn;
using MekmError;
using MekmGlobals;
using MekmTranslator;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Tests change the UI language and ApiUri, so Dispose puts both back.
/// </summary>
public class MekmErrorApiTests : IDisposable
{
    const string ServiceUri = "http://127.0.0.1:18765/api/";
    /// <summary>
    /// One service on port 18765 is shared by all tests of the class. Its answers come from
    /// solutions.json beside the test binaries.
    /// </summary>
    static readonly IncidentService Service = new IncidentService(18765, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "solutions.json"));
    readonly string language = MekmLanguages.LanguageID;

    public MekmErrorApiTests()
    {
        // Touching the static field makes sure the service is started before the first report.
        GC.KeepAlive(Service);
        MekmGlobalSettings.GlobalSettings.AutoSendErrorApi = ServiceUri;
        MekmGlobalSettings.GlobalSettings.AutoSendError = MekmGlobalSettings.AutoSendErrorMailTypes.Anonymous;
        MekmErrorApi.ApiUri = ServiceUri;
        MekmErrorApi.SetReporterToDefault();
    }

    public void Dispose()
    {
        MekmLanguages.LanguageID = language;
        MekmErrorApi.ApiUri = ServiceUri;
    }

    /// <summary>
    /// The exception is thrown instead of only built, so it carries a stack trace.
    /// </summary>
    static Exception Thrown(string message, string inner)
    {
        try
        {
            throw new TimeoutException(message, new InvalidOperationException(inner));
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    static JObject Stored(string hash)
    {
        using (WebClient client = new WebClient())
        {
            // One hash can hold several reports, from repeated runs or identical exceptions. The
            // last one is read.
            JArray reports = (JArray)JObject.Parse(client.DownloadString(ServiceUri + "exceptionreport/" + hash))["Reports"];
            return (JObject)reports[reports.Count - 1];
        }
    }

    /// <summary>
    /// The queued reports that MekmErrorApi still holds.
    /// </summary>
    static int Queued()
    {
        // Reads the private static queue by reflection, and counts it under a lock on the list
        // itself.
        object list = typeof(MekmErrorApi).GetField("ErrorApiList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        lock (list) return ((System.Collections.ICollection)list).Count;
    }

    [Fact]
    public void ReportErrorReturnsHashSolutionsAndIssueKey()
    {
        // The result holds: [0] 40 lowercase hex digits, [1] the German solution, [2] the English
        // one, [3] the issue key. In the message, blank lines collapse and the inner exception is
        // joined with " >> ". Example: "Zeit\r\n\r\nabgelaufen" with inner "innen" and context
        // "Sync" becomes "M-CE: [Sync] Zeit >> abgelaufen >> innen".
        string[] result = MekmErrorApi.ReportError(Thrown("Zeit\r\n\r\nabgelaufen", "innen"), 2, ApiErrorTypes.CriticalError, "Sync", SourceCompanyTypes.TALBENOR);

        Assert.Matches("^[0-9a-f]{40}$", result[0]);
        Assert.StartsWith("Der Server hat nicht rechtzeitig", result[1]);
        Assert.StartsWith("The server did not answer", result[2]);
        Assert.StartsWith("MOB-", result[3]);
        JObject report = Stored(result[0]);
        Assert.Equal("M-CE: [Sync] Zeit >> abgelaufen >> innen", (string)report["Message"]);
        Assert.Equal("CriticalError", (string)report["Type"]);
        Assert.Equal("TALBENOR", (string)report["SourceCompany"]);
        Assert.Equal(2, (int)report["Count"]);
    }

    [Fact]
    public void GetErrorFindsAnEarlierReportByItsHash()
    {
        // Without a context the message has no bracket and keeps the "E: " prefix of Error.
        string[] reported = MekmErrorApi.ReportError("System.TimeoutException: x\n   at Lookup()", "x", 1, ApiErrorTypes.Error, SourceCompanyTypes.unknown);
        // Looking up by hash alone returns the first three entries of the original result.
        string[] found = MekmErrorApi.GetError(null, reported[0]);
        Assert.Equal(new[] { reported[0], reported[1], reported[2] }, found);
        Assert.Equal("E: x", (string)Stored(reported[0])["Message"]);
    }

    [Fact]
    public void AsynchronousReportAnswersInTheUiLanguageOrRaisesTheFailure()
    {
        // The answer must come in this language.
        MekmLanguages.LanguageID = "en";
        string solution = null;
        Exception failure = null;
        ManualResetEvent done = new ManualResetEvent(false);
        MekmErrorApi api = new MekmErrorApi(new Control(), "System.Data.SqlClient.SqlException: refused", "refused", 1, ApiErrorTypes.ErrorBox, SourceCompanyTypes.OBRELIA);
        api.ReportErrorResponse += (s, e) => { solution = e.Sollution; done.Set(); };
        api.ReportErrorAsync();
        Assert.True(done.WaitOne(20000));
        Assert.StartsWith("The SQL Server cannot be reached", solution);

        // Port 1 has no listener, so the send fails. Afterwards ApiUri must read ServiceUri again.
        MekmErrorApi.ApiUri = "http://127.0.0.1:1/api/";
        done.Reset();
        MekmErrorApi down = new MekmErrorApi(new Control(), "trace", "refused", 1, ApiErrorTypes.ErrorBox, SourceCompanyTypes.OBRELIA);
        down.ReportErrorException += (s, e) => { failure = e.Ex; done.Set(); };
        down.ReportErrorAsync();
        Assert.True(done.WaitOne(20000));
        Assert.IsType<MekmErrorApiException>(failure);
        Assert.Equal(ServiceUri, MekmErrorApi.ApiUri);
        // Waits until the queue has drained so no report carries into later tests.
        FormDriver.Pump(() => Queued() == 0);

        // Switched off, a report raises nothing and is let go.
        failure = null;
        MekmErrorApi off = new MekmErrorApi(new Control(), "trace", "refused", 1, ApiErrorTypes.ErrorBox, SourceCompanyTypes.OBRELIA, "", "", MekmGlobalSettings.AutoSendErrorMailTypes.Off);
        off.ReportErrorException += (s, e) => failure = e.Ex;
        off.ReportErrorResponse += (s, e) => solution = null;
        off.ReportErrorAsync();
        FormDriver.Pump(() => Queued() == 0);
        Assert.Null(failure);
        // Switched off, neither event is raised, so solution keeps its earlier value.
        Assert.NotNull(solution);
    }

    [Fact]
    public void ReporterFollowsTheAutoSendSetting()
    {
        MekmGlobalSettings.GlobalSettings.AutoSendErrorName = "Default";
        MekmGlobalSettings.GlobalSettings.AutoSendError = MekmGlobalSettings.AutoSendErrorMailTypes.Ask;
        // Ask mode sends nothing and returns null.
        Assert.Null(MekmErrorApi.ReportError(Thrown("a", "b"), 1, ApiErrorTypes.Error, "", SourceCompanyTypes.unknown));

        MekmGlobalSettings.GlobalSettings.AutoSendError = MekmGlobalSettings.AutoSendErrorMailTypes.Anonymous;
        MekmErrorApi.SetReporter("Anna", "anna@example.org");
        JObject anonymous = Stored(MekmErrorApi.ReportError(Thrown("a", "b"), 1, ApiErrorTypes.Error, "", SourceCompanyTypes.unknown)[0]);
        // Anonymous mode drops the reporter even after SetReporter.
        Assert.Equal("", (string)anonymous["ReporterName"]);

        MekmGlobalSettings.GlobalSettings.AutoSendError = MekmGlobalSettings.AutoSendErrorMailTypes.Named;
        // Before SetReporter, Named mode reports the configured AutoSendErrorName.
        Assert.Equal("Default", MekmErrorApi.ActualReporterName);
        MekmErrorApi.SetReporter("Anna", "anna@example.org");
        JObject named = Stored(MekmErrorApi.ReportError(Thrown("a", "b"), 1, ApiErrorTypes.Error, "", SourceCompanyTypes.unknown)[0]);
        Assert.Equal("Anna", (string)named["ReporterName"]);
        Assert.Equal("anna@example.org", (string)named["ReporterEmail"]);
        // An unknown source company is stored as the empty string.
        Assert.Equal("", (string)named["SourceCompany"]);
    }

    [Fact]
    public void SourceCompanyComesFromTheEarlierMarkerOfTheStackTrace()
    {
        // The marker that appears first in the trace wins. An explicit company overrides the
        // trace. A null trace or a trace without a marker gives unknown.
        string both = "at A() in D:\\OBRELIA.Obdario\\a.cs\n at B() in D:\\TALBENOR\\b.cs";
        Assert.Equal(SourceCompanyTypes.OBRELIA, MekmErrorApi.GetSourceCompanyTypes(SourceCompanyTypes.unknown, both));
        Assert.Equal(SourceCompanyTypes.TALBENOR, MekmErrorApi.GetSourceCompanyTypes(SourceCompanyTypes.unknown, "at B() in D:\\TALBENOR\\b.cs"));
        Assert.Equal(SourceCompanyTypes.TALBENOR, MekmErrorApi.GetSourceCompanyTypes(SourceCompanyTypes.TALBENOR, both));
        Assert.Equal(SourceCompanyTypes.unknown, MekmErrorApi.GetSourceCompanyTypes(SourceCompanyTypes.unknown, null));
        Assert.Equal(SourceCompanyTypes.unknown, MekmErrorApi.GetSourceCompanyTypes(SourceCompanyTypes.unknown, "at C()"));
    }
}
