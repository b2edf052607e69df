// Stand-in for the incident service that MekmErrorApi sends error reports to; the real service
// can't be had here. It listens on 127.0.0.1 only, keeps the reports in memory, answers each
// report with a hash of its stack trace, an issue key per hash and the known solutions of its own
// data (solutions.json), and gives back what it stored for a hash.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IncidentServiceStandIn
{
    public class IncidentService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JArray solutions;
        private readonly Dictionary<string, JObject> issues = new Dictionary<string, JObject>();

        /// <summary>
        /// Serves http://127.0.0.1:port/api/ with the solutions of the given file.
        /// </summary>
        public IncidentService(int port, string solutionsFile)
        {
            solutions = JArray.Parse(File.ReadAllText(solutionsFile));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/api/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                JObject answer;
                try
                {
                    answer = Answer(context.Request);
                    if (answer == null) status = 404;
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = new JObject(new JProperty("Message", ex.Message));
                }
                byte[] body = Encoding.UTF8.GetBytes((answer ?? new JObject(new JProperty("Message", "Not found"))).ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            lock (issues)
            {
                if (request.HttpMethod == "POST" && path == "/api/exceptionreport")
                {
                    JObject report;
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        report = JObject.Parse(reader.ReadToEnd());
                    }
                    string stacktrace = (string)report["Stacktrace"] ?? "";
                    string hash = Hash(stacktrace);
                    JObject issue;
                    if (!issues.TryGetValue(hash, out issue))
                    {
                        issue = new JObject(new JProperty("StacktraceHash", hash), new JProperty("IssueKey", "MOB-" + (issues.Count + 1)));
                        JObject known = KnownSolutions(stacktrace + "\n" + (string)report["Message"]);
                        if (known != null) issue.Add("KnownSolutions", known);
                        issue.Add("Reports", new JArray());
                        issues.Add(hash, issue);
                    }
                    ((JArray)issue["Reports"]).Add(report);
                    JObject result = (JObject)issue.DeepClone();
                    result.Remove("Reports");
                    return result;
                }
                if (request.HttpMethod == "GET" && path.StartsWith("/api/exceptionreport/"))
                {
                    JObject issue;
                    issues.TryGetValue(path.Substring("/api/exceptionreport/".Length), out issue);
                    return issue;
                }
            }
            return null;
        }

        private JObject KnownSolutions(string text)
        {
            foreach (JObject solution in solutions)
            {
                if (text.Contains((string)solution["Match"]))
                {
                    return new JObject(new JProperty("de", solution["de"]), new JProperty("en", solution["en"]));
                }
            }
            return null;
        }

        private static string Hash(string stacktrace)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(stacktrace))).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    static class Program
    {
        /// <summary>
        /// IncidentServiceStandIn.exe [port] [solutions file]; it runs until it is ended.
        /// </summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string solutionsFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "solutions.json");
            using (new IncidentService(port, solutionsFile))
            {
                Console.WriteLine("Incident service stand-in on http://127.0.0.1:" + port + "/api/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
