/*
 * Runs the LoginUser1Coded web test through the stub engine against the stub site and checks both
 * the returned failure count and the captured console report. The static constructor starts the
 * site once, since a second listener on the same prefix would not start. The first test uses the
 * output folder's data and expects eight passes. The second test writes one wrong password and one
 * empty password and expects four failures, none of them on a GET.
 */
namespace WebTestsProject.Tests
{
    using System;
    using System.IO;
    using Microsoft.VisualStudio.TestTools.WebTesting;
    using Xunit;

    public class LoginUser1CodedTests
    {
        static LoginUser1CodedTests()
        {
            MembershipExample.Site.Start();
        }

        [Fact]
        public void EveryUserLogsOnAndOff()
        {
            Assert.Contains("8 passed, 0 failed", Run(AppContext.BaseDirectory, 0));
        }

        [Fact]
        public void WrongAndEmptyPasswordsFailTheLogOnAndLogOffPosts()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "UserTestData.csv"), "UserId,Password\nalice,wrong\nbob,\n");
            Assert.DoesNotContain("Failed GET", Run(folder, 4));
        }

        static string Run(string dataFolder, int failed)
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Assert.Equal(failed, WebTestEngine.Run(typeof(LoginUser1Coded), dataFolder));
            return output.ToString();
        }
    }
}
