// Stand-in for the MembershipExample site, on HttpListener.
namespace MembershipExample
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// The hidden __VIEWSTATE and __EVENTVALIDATION fields written below hold only Base64 of the
    /// page name and member. Serve never reads them back from a post, unlike ASP.NET Web Forms,
    /// which decodes view state on postback.
    /// </summary>
    public static class Site
    {
        const string Folder = "/FeaturesComparison/Not_pkindividual_FeaturesComparison_intra_family_tests/LoginUser_AddTitle/Login_Membership_wt41-part3/";
        static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();

        public static void Start()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:2062" + Folder);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Serve(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        static void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            string session = context.Request.Cookies["session"]?.Value ?? "";
            string member = Sessions.GetValueOrDefault(session);
            string page = context.Request.Url.AbsolutePath.Substring(Folder.Length);
            bool logOn = page == "Login.aspx" && form["UsersLoginLinkButton"] != null;
            string content = null;
            if (logOn && File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Members.csv")).Skip(1).Contains(form["UserName"] + "," + form["Password"]))
            {
                session = Guid.NewGuid().ToString();
                Sessions[session] = form["UserName"];
                response.AppendHeader("Set-Cookie", "session=" + session);
                response.Redirect("Default.aspx");
            }
            else if (page == "Login.aspx")
            {
                content = "<input name=\"UserName\" /><input type=\"password\" name=\"Password\" />"
                    + "<input type=\"submit\" name=\"UsersLoginLinkButton\" value=\"Log On\" />" + (logOn ? "Log on failed." : "");
            }
            else if (page == "Default.aspx" && member == null)
            {
                response.Redirect("Login.aspx");
            }
            else if (page == "Default.aspx" && form["LogOut"] != null)
            {
                Sessions.Remove(session);
                response.Redirect("LoginStatus.aspx?__Fck__Modal=True");
            }
            else if (page == "Default.aspx" || page == "LoginStatus.aspx")
            {
                content = member == null ? "Nobody is logged on." : "Welcome, " + HttpUtility.HtmlEncode(member) + ".";
            }
            else
            {
                response.StatusCode = 404;
            }
            if (content != null)
            {
                string state = Convert.ToBase64String(Encoding.UTF8.GetBytes(page + "|" + member));
                response.OutputStream.Write(Encoding.UTF8.GetBytes("<form method=\"post\">"
                    + "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"" + state + "\" />"
                    + "<input type=\"hidden\" name=\"__EVENTVALIDATION\" value=\"" + state + "\" />" + content
                    + "<div" + (member == null ? " style=\"display:none;\"" : "") + "><input type=\"submit\" name=\"LogOut\" value=\"Logout\" /></div></form>"));
            }
            response.Close();
        }
    }
}
