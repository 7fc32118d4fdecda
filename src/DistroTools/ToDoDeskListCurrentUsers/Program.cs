using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Web;
using System.Diagnostics;
using System.IO;

namespace ComponentOwl.EmailSubmit
{
    public static class Program
    {

        static string EmailAddress = "";
        static string FirstName = "";
        static bool FullEmailCourse = false;

        private const string PostURL = "http://x.vendor.example/activate/to-do-desklist";
        private const string GETURLBase = "http://www.vendor.example/activate/to-do-desklist";

        const int MaxTries = 3;

        /// <summary>
        /// Sends an email address to the vendor's server for registering as a
        /// user for the ToDoDeskList course.
        /// </summary>
        /// <param name="args">
        /// Command-line arguments are:
        ///     string sFirstName - The first name of the user
        ///     string sEmail - The email address of the user
        ///     string FullEmailCourse - y or n
        /// </param>
        /// <returns>Always 0</returns>
        static public int Main(string[] args)
        {
            // Validate command-line args
            if (args.Length != 3)
            {
                // A wrong argument count exits with 0 and sends nothing, so the exit code never
                // signals failure.
                return (0);
            }

            // Initialize the email address and first name
            FirstName = args[0];
            EmailAddress = args[1];
            // The match is case-sensitive, so only exactly "y" selects the full course and "Y"
            // means false.
            if (args[2].Equals("y"))
                FullEmailCourse = true;

            // Send email to the server where it will create a user account
            SendEmailAdddressToComponentOwl(EmailAddress, FirstName, FullEmailCourse);
            // Done
            return (0);
        }

        /// <summary>
        /// Sends an email address to the vendor's server for registering as
        /// a user for the ToDoDeskList course.
        /// </summary>
        /// <param name="sFirstName">First name of the user</param>
        /// <param name="sEmail">Email address of the user</param>
        /// <param name="FullEmailCourse">True to get the full length course, false otherwise</param>
        /// <returns>TRUE on success, FALSE on error</returns>
        static public bool SendEmailAdddressToComponentOwl
        (
            string sEmail,
            string sFirstName,
            bool FullEmailCourse)
            {
                return (SendEmailAdddressToComponentOwl(sEmail, sFirstName, FullEmailCourse, 0));
            }

            /// <summary>
            /// Tries counts the failed attempts so far. Odd values (1 and 3) send without the
            /// system proxy, so the attempts alternate between proxy and direct. Only WebException
            /// is handled here; any other exception reaches the caller.
            /// </summary>
            static public bool SendEmailAdddressToComponentOwl
        (
            string sEmail,
            string sFirstName,
            bool FullEmailCourse,
            int Tries)
        {
            try
            {
                // Create a request string
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("emailaddress={0}", Uri.EscapeDataString(sEmail));
                sb.AppendFormat("&firstname={0}", Uri.EscapeDataString(sFirstName));
                // This posts "true" or "false", while the browser fallback sends "yes" or "no".
                sb.AppendFormat("&fullcourse={0}", FullEmailCourse.ToString().ToLower());

                // Create POST data and convert it to a byte array.
                string strPostData = sb.ToString();
                // After escaping, the form string holds only ASCII characters, so ASCII encoding
                // loses nothing.
                byte[] postBytes = Encoding.ASCII.GetBytes(strPostData);

                // Prepare web request...
                WebRequest webRequest = WebRequest.Create(PostURL);

                // Turn off Proxy on every other try
                if (Tries % 2 == 1)
                    webRequest.Proxy = null;

                // Construct new HttpWebRequest
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength has to be set before GetRequestStream and must equal the byte
                // count actually written.
                webRequest.ContentLength = postBytes.Length;

                // Get the request stream.
                Stream newStream = webRequest.GetRequestStream();

                // Write the data to the request stream.
                newStream.Write(postBytes, 0, postBytes.Length);
                // The body stream must be closed before GetResponse sends the request.
                newStream.Close();

                // Send the request and wait for the server's answer
                webRequest.GetResponse().Close();
                // GetResponse throws WebException for error HTTP statuses as well as connection
                // failures, so both lead to a retry.
                return (true);
            }
            catch (WebException)
            {
                // Wait 5 seconds and retry
                Thread.Sleep(5000);
                // Tries starts at 0 and retries continue while it is below MaxTries, so up to four
                // POSTs are made. Each failure, including the last, is followed by a five-second
                // wait before the browser fallback.
                if (Tries < MaxTries)
                {
                    Tries++;
                    return (SendEmailAdddressToComponentOwl(sEmail, sFirstName, FullEmailCourse, Tries));
                }

                // Construct a URL to load the same page
                string sUrl = GETURLBase + "?email=" + HttpUtility.UrlEncode(sEmail) + "&firstname=" + HttpUtility.UrlEncode(sFirstName);
                if (FullEmailCourse)
                    sUrl = sUrl + "&fullcourse=yes";
                else
                    sUrl = sUrl + "&fullcourse=no";

                // Show in a browser
                Process proc = new Process();
                try
                {
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.FileName = sUrl;
                    proc.Start();
                }
                catch
                {
                    // If it doesn't work, try Internet Explorer instead
                    try
                    {
                        proc.StartInfo.FileName = "iexplore";
                        proc.StartInfo.Arguments = sUrl;
                        proc.Start();
                    }
                    catch
                    {
                        // Returns false only when neither the default handler nor iexplore can be
                        // started.
                        return (false);
                    }
                }

                // Done
                return (true);
            }
        }

    }
}
