// Stand-in for the vendor's server, which can't be had here: it takes the
// registration form that ToDoDeskListCurrentUsers POSTs to
// http://x.vendor.example/activate/to-do-desklist and creates the account by
// printing one line for it. The program reaches it through
// http_proxy=http://127.0.0.1:8080.
using System;
using System.IO;
using System.Net;
using System.Web;

namespace ComponentOwl.VendorServer
{
    public static class Program
    {
        /// <summary>
        /// Listens on port 8080 and creates an account for each registration.
        /// </summary>
        static public void Main()
        {
            // A request through a proxy carries the vendor's host name, so listen on any host
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:8080/activate/to-do-desklist/");
            listener.Start();
            Console.WriteLine("Listening on port 8080");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();

                // Only a POST registers a user
                if (context.Request.HttpMethod != "POST")
                {
                    context.Response.StatusCode = 405;
                    context.Response.Close();
                    continue;
                }

                // Read the form and create the account
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var form = HttpUtility.ParseQueryString(body);
                Console.WriteLine("Created account for {0} <{1}>, full course: {2}",
                    form["firstname"], form["emailaddress"], form["fullcourse"]);

                // Answer 200
                context.Response.Close();
            }
        }
    }
}
