// Stand-in for Visual Studio's web test framework and the engine that runs web tests.
namespace Microsoft.VisualStudio.TestTools.WebTesting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;

    public enum DataBindingAccessMethod
    {
        Unique
    }

    public enum ValidationLevel
    {
        Low,
        High
    }

    public class DataSourceAttribute : Attribute
    {
        /// <summary>
        /// The stub keeps only the table name and ignores the name, provider, connection string and
        /// access method. Run reads a CSV file named after the table from a folder, whereas Visual
        /// Studio opens the source through its connection string.
        /// </summary>
        public DataSourceAttribute(string name, string providerName, string connectionString, DataBindingAccessMethod accessMethod, string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataBindingAttribute : Attribute
    {
        /// <summary>
        /// The data source and table names are ignored here; Run finds the column by name in the
        /// header line of that one file.
        /// </summary>
        public DataBindingAttribute(string dataSourceName, string tableName, string columnName, string contextVariableName)
        {
            ColumnName = columnName;
            ContextVariableName = contextVariableName;
        }

        public string ColumnName { get; }

        public string ContextVariableName { get; }
    }

    public class WebTestContext : Dictionary<string, object>
    {
        public ValidationLevel ValidationLevel { get; set; } = ValidationLevel.High;
    }

    public abstract class WebTest
    {
        public WebTestContext Context { get; } = new WebTestContext();

        public bool PreAuthenticate { get; set; }

        public event EventHandler<ValidationEventArgs> ValidateResponse;

        public abstract IEnumerator<WebTestRequest> GetRequestEnumerator();

        internal void OnValidateResponse(ValidationEventArgs e)
        {
            ValidateResponse?.Invoke(this, e);
        }
    }

    public class WebTestRequest
    {
        public WebTestRequest(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public string Method { get; set; } = "GET";

        public int ThinkTime { get; set; }

        public int Timeout { get; set; } = 60;

        public string ExpectedResponseUrl { get; set; }

        public FormPostHttpBody Body { get; set; }

        public QueryStringParameterCollection QueryStringParameters { get; } = new QueryStringParameterCollection();

        public event EventHandler<ExtractionEventArgs> ExtractValues;

        internal void OnExtractValues(ExtractionEventArgs e)
        {
            ExtractValues?.Invoke(this, e);
        }
    }

    public class QueryStringParameterCollection : List<(string Name, string Value, bool UrlEncode)>
    {
        public void Add(string name, string value, bool urlEncode, bool useToGroupUniqueResults)
        {
            Add((name, value, urlEncode));
        }
    }

    public class FormPostHttpBody
    {
        public Dictionary<string, string> FormPostParameters { get; } = new Dictionary<string, string>();
    }

    public class WebTestResponse
    {
        public Uri ResponseUri { get; set; }

        public string BodyString { get; set; }
    }

    public class ValidationEventArgs : EventArgs
    {
        public WebTestRequest Request { get; set; }

        public WebTestResponse Response { get; set; }

        public bool IsValid { get; set; } = true;

        public string Message { get; set; }
    }

    public class ExtractionEventArgs : EventArgs
    {
        public WebTest WebTest { get; set; }

        public WebTestResponse Response { get; set; }

        public bool Success { get; set; } = true;
    }

    public static class WebTestEngine
    {
        public static int Main(string[] args)
        {
            Assembly assembly = Assembly.LoadFrom(args[0]);
            string dataFolder = args.Length > 1 ? args[1] : Path.GetDirectoryName(assembly.Location);
            return assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(WebTest)) && !t.IsAbstract).Sum(t => Run(t, dataFolder)) == 0 ? 0 : 1;
        }

        public static int Run(Type testType, string dataFolder)
        {
            string[] rows = File.ReadAllLines(Path.Combine(dataFolder, testType.GetCustomAttribute<DataSourceAttribute>().TableName + ".csv"));
            int passed = 0;
            int failed = 0;
            foreach (string row in rows.Skip(1))
            {
                WebTest test = (WebTest)Activator.CreateInstance(testType);
                foreach (DataBindingAttribute binding in testType.GetCustomAttributes<DataBindingAttribute>())
                {
                    // Each row is split at every comma with no handling of quotes, unlike a Visual
                    // Studio CSV data source, which honours quoted fields.
                    test.Context[binding.ContextVariableName] = row.Split(',')[Array.IndexOf(rows[0].Split(','), binding.ColumnName)];
                }
                using HttpClient client = new HttpClient();
                for (IEnumerator<WebTestRequest> requests = test.GetRequestEnumerator(); requests.MoveNext();)
                {
                    WebTestRequest request = requests.Current;
                    string url = request.Url;
                    string message;
                    try
                    {
                        url = Bind(test, url) + string.Concat(request.QueryStringParameters.Select((p, i) =>
                            (i == 0 ? "?" : "&") + p.Name + "=" + (p.UrlEncode ? Uri.EscapeDataString(Bind(test, p.Value)) : Bind(test, p.Value))));
                        message = Send(client, test, request, url);
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                    }
                    if (message == null)
                    {
                        passed++;
                        Console.WriteLine("Passed " + request.Method + " " + url);
                    }
                    else
                    {
                        failed++;
                        Console.WriteLine("Failed " + request.Method + " " + url + ": " + message);
                    }
                }
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            return failed;
        }

        static string Send(HttpClient client, WebTest test, WebTestRequest request, string url)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.Method), url);
            if (request.Body != null)
            {
                message.Content = new FormUrlEncodedContent(request.Body.FormPostParameters.Select(p => KeyValuePair.Create(p.Key, Bind(test, p.Value))));
            }
            HttpResponseMessage response = client.Send(message, new CancellationTokenSource(TimeSpan.FromSeconds(request.Timeout)).Token);
            WebTestResponse result = new WebTestResponse { ResponseUri = response.RequestMessage.RequestUri, BodyString = response.Content.ReadAsStringAsync().Result };
            ExtractionEventArgs extraction = new ExtractionEventArgs { WebTest = test, Response = result };
            request.OnExtractValues(extraction);
            ValidationEventArgs validation = new ValidationEventArgs { Request = request, Response = result };
            test.OnValidateResponse(validation);
            int status = (int)response.StatusCode;
            return status >= 400 ? "Status " + status : !extraction.Success ? "Extraction failed" : validation.IsValid ? null : validation.Message;
        }

        static string Bind(WebTest test, string text)
        {
            return Regex.Replace(text, "{{(.+?)}}", m => test.Context[m.Groups[1].Value].ToString());
        }
    }
}
