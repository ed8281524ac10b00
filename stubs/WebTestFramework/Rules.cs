// Stand-in for the rules of Visual Studio's web test framework.
namespace Microsoft.VisualStudio.TestTools.WebTesting.Rules
{
    using System;
    using System.Net;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Unlike Visual Studio's, these rule classes derive from nothing and their Validate and
    /// Extract methods override nothing; there, they derive from ValidationRule or ExtractionRule.
    /// </summary>
    public class ValidateResponseUrl
    {
        public void Validate(object sender, ValidationEventArgs e)
        {
            string url = e.Response.ResponseUri.AbsoluteUri;
            if (e.Request.ExpectedResponseUrl != null && e.Request.ExpectedResponseUrl != url)
            {
                e.IsValid = false;
                e.Message = "Response URL was " + url;
            }
        }
    }

    public class ValidationRuleFindText
    {
        public string FindText { get; set; }

        public bool IgnoreCase { get; set; }

        public bool UseRegularExpression { get; set; }

        public bool PassIfTextFound { get; set; }

        public void Validate(object sender, ValidationEventArgs e)
        {
            bool found = UseRegularExpression
                ? Regex.IsMatch(e.Response.BodyString, FindText, IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                : e.Response.BodyString.Contains(FindText, IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            if (found != PassIfTextFound)
            {
                e.IsValid = false;
                e.Message = (found ? "Found " : "Did not find ") + FindText;
            }
        }
    }

    public class ExtractHiddenFields
    {
        public string ContextParameterName { get; set; }

        public void Extract(object sender, ExtractionEventArgs e)
        {
            MatchCollection inputs = Regex.Matches(e.Response.BodyString, "<input[^>]*type=\"hidden\"[^>]*>", RegexOptions.IgnoreCase);
            e.Success = inputs.Count > 0;
            foreach (Match input in inputs)
            {
                string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                e.WebTest.Context["$HIDDEN" + ContextParameterName + "." + name] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
        }
    }
}
