/*
 * Drives one sign-in and sign-out pass through a membership web site as a coded Visual Studio web
 * test. The framework pulls requests from GetRequestEnumerator one at a time, sends each one, runs
 * its extraction and validation rules, and only then resumes the iterator. Hidden form fields
 * pulled from the first response are stored in the test context and posted back by the second
 * request. Credentials come from the bound data row. The order of the four requests therefore
 * matters.
 */
namespace WebTestsProject
{
    using System;
    using System.Collections.Generic;
    using Microsoft.VisualStudio.TestTools.WebTesting;
    using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

    /// <summary>
    /// With Unique access, rows of the UserTestData table are not shared between iterations, so
    /// each iteration signs in with its own row.
    /// </summary>
    [DataSource("DataSource1", "System.Data.SqlClient", "Data Source=.\\SQLEXPRESS;AttachDbFilename=\"C:\\Documents and Settings\\testuser\\My Documents\\Visual Studio 2008\\Projects\\SampleWebApps\\MembershipExample\\MembershipExample\\App_Data\\ASPNETDB.MDF\";Integrated Security=True;User Instance=True", Microsoft.VisualStudio.TestTools.WebTesting.DataBindingAccessMethod.Unique, "UserTestData")]
    [DataBinding("DataSource1", "UserTestData", "UserId", "DataSource1.UserTestData.UserId")]
    [DataBinding("DataSource1", "UserTestData", "Password", "DataSource1.UserTestData.Password")]
    public class LoginUser1Coded : WebTest
    {
        
        /// <summary>
        /// Sets the context value that every request URL starts with, so the test can target
        /// another server by changing it here.
        /// </summary>
        public LoginUser1Coded()
        {
            // The ExpectedResponseUrl values on request1 and request3 spell out the host in full
            // rather than using this parameter, so they have to be edited alongside it.
            this.Context.Add("WebServer1", "http://localhost:2062");
            this.PreAuthenticate = true;
        }

        /// <summary>
        /// Because this is an iterator, the code after each yield runs only once the previous
        /// response has been received and its rules have run.
        /// </summary>
        public override IEnumerator<WebTestRequest> GetRequestEnumerator()
        {
            // Initialize validation rules that apply to all requests in the WebTest
            if ((this.Context.ValidationLevel >= Microsoft.VisualStudio.TestTools.WebTesting.ValidationLevel.Low))
            {
                // Compares each response's final URL with that request's ExpectedResponseUrl,
                // which is set on request1 and request3.
                ValidateResponseUrl validationRule5 = new ValidateResponseUrl();
                this.ValidateResponse += new EventHandler<ValidationEventArgs>(validationRule5.Validate);
            }
            if ((this.Context.ValidationLevel >= Microsoft.VisualStudio.TestTools.WebTesting.ValidationLevel.Low))
            {
                // Because the rule is test-wide, every response, including the login page, is
                // searched for the exact, case-sensitive text, and the check passes only when it
                // is found.
                ValidationRuleFindText validationRule6 = new ValidationRuleFindText();
                validationRule6.FindText = "Logout";
                validationRule6.IgnoreCase = false;
                validationRule6.UseRegularExpression = false;
                validationRule6.PassIfTextFound = true;
                this.ValidateResponse += new EventHandler<ValidationEventArgs>(validationRule6.Validate);
            }
            WebTestRequest request0 = new WebTestRequest("{{WebServer1}}/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_fam" +
                    "ily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/Login.aspx");
            // ThinkTime is the pause in seconds before this request, and Timeout is the limit in
            // seconds for its response.
            request0.ThinkTime = 3;
            request0.Timeout = 60;
            // The value is already percent-encoded, and the first false flag stops the framework
            // from encoding it a second time.
            request0.QueryStringParameters.Add("ReturnUrl", "%2f%46%65%61%74%75%72%65%73%43%6f%6d%70%61%72%69%73%6f%6e%2f%4e%6f%74%5f%70%6b%69%6" +
                    "e%64%69%76%69%64%75%61%6c%5f%46%65%61%74%75%72%65%73%43%6f%6d%70%61%72%69%73%6f%6" +
                    "e%5f%69%6e%74%72%61%5f%66%61%6d%69%6c%79%5f%74%65%73%74%73%2f%4c%6f%67%69%6e%55%7" +
                    "3%65%72%5f%41%64%64%54%69%74%6c%65%2f%48%6f%6d%65%2e%61%73%70%78", false, false);
            // Stores every hidden input of this response under $HIDDEN1.<fieldname>, which
            // request1 reads. Renaming "1" means changing those references too.
            ExtractHiddenFields extractionRule1 = new ExtractHiddenFields();
            extractionRule1.ContextParameterName = "1";
            request0.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule1.Extract);
            yield return request0;
            request0 = null;
            
            WebTestRequest request1 = new WebTestRequest("{{WebServer1}}/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_fam" +
                    "ily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/Login.aspx");
            request1.Method = "POST";
            request1.ExpectedResponseUrl = "http://localhost:2062/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_f" +
                    "amily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/Default.aspx";
            request1.ThinkTime = 4;
            request1.Timeout = 60;
            FormPostHttpBody request1Body = new FormPostHttpBody();
            request1Body.FormPostParameters.Add("__EVENTTARGET", "");
            request1Body.FormPostParameters.Add("__EVENTARGUMENT", "");
            // These placeholders resolve only after request0's response has been extracted, so
            // this request must stay after request0.
            request1Body.FormPostParameters.Add("__VIEWSTATE", "{{$HIDDEN1.__VIEWSTATE}}");
            // Posted as a fixed value rather than read from the page.
            request1Body.FormPostParameters.Add("MembershipDropDownListbox", "3dTG6SXUbNIbj/_C2xrZA==");
            request1Body.FormPostParameters.Add("UsersLoginLinkButton", "Log On");
            request1Body.FormPostParameters.Add("__EVENTVALIDATION", "{{$HIDDEN1.__EVENTVALIDATION}}");
            request1Body.FormPostParameters.Add("RegisterUserLinkButton", "Register as a new user");
            // Filled from the current data row through the DataBinding attributes.
            request1Body.FormPostParameters.Add("UserName", "{{DataSource1.UserTestData.UserId}}");
            request1Body.FormPostParameters.Add("Password", "{{DataSource1.UserTestData.Password}}");
            request1.Body = request1Body;
            ExtractHiddenFields extractionRule2 = new ExtractHiddenFields();
            request1.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule2.Extract);
            yield return request1;
            request1 = null;

            WebTestRequest request3 = new WebTestRequest("{{WebServer1}}/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_fam" +
                    "ily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/Default.aspx");
            request3.Method = "POST";
            request3.ExpectedResponseUrl = "http://localhost:2062/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_f" +
                    "amily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/LoginStatus.aspx?__Fck" +
                    "__Modal=True";
            request3.QueryStringParameters.Add("__FckModal", "True", false, false);
            request3.ThinkTime = 4;
            request3.Timeout = 60;
            FormPostHttpBody request3Body = new FormPostHttpBody();
            request3Body.FormPostParameters.Add("__EVENTTARGET", "");
            request3Body.FormPostParameters.Add("__EVENTARGUMENT", "");
            // Unlike request1, the view state and event validation here are fixed literal values,
            // not extracted ones, so they depend on the page producing the same form state on
            // every run.
            request3Body.FormPostParameters.Add("__VIEWSTATE", "/wEPDwULLTEzODg3MTI0NTYPZBYCZg9kFgQCAQ9kFgICCQ8PFggeC05hdmlnYXRlVXJsBTcvRmVhdHVyZXND" +
                    "b21wYXJpc29uL05vdF9wa2luZGl2aWR1YWxfRmVhdHVyZXNDb21wYXJpc29uX2ludHJhX2ZhbWls" +
                    "eV90ZXN0cy9Mb2dpblVzZXJfQWRkVGl0bGUvaW5kZXguYXNweB4HVG9vbFRpcAULRmlyc3QgUGFn" +
                    "ZSBkHghDc3NDbGFzcwUPRmlyc3RMaW5rQnV0dG9uZGQCAw8WAh8BBSdMb2dpblN0YXR1cy5hc3B4" +
                    "P19fRmNrX19Nb2RhbD1Ucnl1aHlkGAIFHl9fQ29udHJvbHNSZXF1aXJlUG9zdEJhY2tLZXlfXxYF" +
                    "BRdDaGFuZ2VQYXNzd29yZExpbmtCdXR0b24FCExvZ091dFBhbAURTG9naW5QYW5lbE1lbWJlcnNo" +
                    "aXAFD01lbWJlcnNoaXBNYW5hZ2UFD1VzZXJzTG9naW5QYW5hbMawJbGBh1T3p6KIRxqo/ZbL++YH");
            request3Body.FormPostParameters.Add("__EVENTVALIDATION", "/wEWCwLao4ybBwLOmpiPAwLK8Zy/AgLY19q+AwK4weurAwLS39bvDgKD/YiqDAKf6/XWDALF4ICiB" +
                    "gLq89ydAgK+7a7cDJyunXc8jH6SLgeEiwzR+ynSrVBMEfk=");
            // The LogOut field carries the button's value, which selects the sign-out postback on
            // Default.aspx.
            request3Body.FormPostParameters.Add("LogOut", "Logout");
            request3Body.FormPostParameters.Add("ChangePasswordLinkButton", "Change your password");
            request3.Body = request3Body;
            yield return request3;
            request3 = null;
            
            // Fetches the status page directly by GET, with the same __FckModal query value that
            // request3 is expected to land on.
            WebTestRequest request4 = new WebTestRequest("{{WebServer1}}/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_fam" +
                    "ily_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/LoginStatus.aspx");
            request4.QueryStringParameters.Add("__FckModal", "True", false, false);
            request4.ThinkTime = 3;
            request4.Timeout = 60;
            // This is the last yield, so the iteration ends once this response has been handled.
            yield return request4;
            request4 = null;
        }
    }
}
