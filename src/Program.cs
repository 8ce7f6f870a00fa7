/*
 * Either sends four arguments as query values in an HTTP GET, or mirrors a text file from one MQL
 * Files folder to every Files folder of the other version. With exactly four arguments Main calls
 * SendData and returns, discarding any exception. Otherwise an optional single argument replaces
 * the default Files path. From under MQL5, parent.txt goes to each MQL4\Files folder; from under
 * MQL4, child.txt goes to each MQL5\Files folder. A destination is replaced only when CountLines
 * gives it a different line count from the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace CopyMT
{


    class Program
    {

        static async Task Main(string[] args)
        {

            String orgPath = @"C:\Users\user\AppData\Roaming\MetaQuotes\Terminal\082F53F5881F3D6022DF806C3D307B50\MQL4\Files";


            // Only prints a notice: with no arguments, execution continues with the default path,
            // as it does for two or three arguments.
            if (args.Length == 0)
            {
                Console.WriteLine("No args");
            }
            if (args.Length == 4)
            {
                try
                {
                    await SendData(args);

                }
                catch (Exception)
                {

                }

                return;

            }

            if (args.Length == 1)
            {
                orgPath = args[0];

            }
            // For a path ending in MQL4\Files, this yields the MQL4 folder, whose name picks the
            // copy direction below.
            string mqlDir = Path.GetDirectoryName(orgPath);
            // Goes up two levels from mqlDir, the MQL4 or MQL5 folder, to reach the folder that
            // holds every terminal instance, so the search below covers both versions.
            string dirTerminal = Path.GetDirectoryName(Path.GetDirectoryName(mqlDir));
            String targetMql = "";
            String filename = "";
            if (Path.GetFileName(mqlDir) == "MQL5") { targetMql = "MQL4"; filename = "parent.txt"; }
            if (Path.GetFileName(mqlDir) == "MQL4") { targetMql = "MQL5"; filename = "child.txt"; }

            string[] sourceFiles = Directory.GetFiles(orgPath, filename);
            // With a literal file name, at most one match exists, so only sourceFiles[0] is used.
            if (sourceFiles.Length == 0) return;
            int sourceLineCount = CountLines(sourceFiles[0]);
            string[] dirs = Directory.GetDirectories(dirTerminal, targetMql, SearchOption.AllDirectories);
            foreach (String d in dirs)
            {

                if (!Directory.Exists(d + @"\Files")) { continue; }
                Console.WriteLine(" Path " + targetMql + " " + d + "  copy  " + filename);
                String desFile = d + @"\Files\" + filename;
                if (File.Exists(desFile))
                {

                    // Only line counts are compared: with a 12-line source, a 12-line destination
                    // is kept even if its text differs, while an 11-line one is replaced.
                    if (CountLines(desFile) != sourceLineCount)
                    {
                        File.Delete(desFile);
                        File.Copy(sourceFiles[0], desFile);
                    }

                }
                else
                {    File.Copy(sourceFiles[0], desFile);   }

            }

        }
        /// <summary>
        /// Returns the number of ReadLine results, so an empty file gives 0, and any failure to
        /// open or read gives -1.
        /// </summary>
        static int CountLines(String path)
        {
            List<String> lines = new List<String>();
            try
            {
                StreamReader reader = new StreamReader(path);
                String line = reader.ReadLine();
                while (line != null)
                {
                    lines.Add(line);
                    line = reader.ReadLine();

                }
                reader.Close();
            }
            catch (Exception)
            {
                return -1;
            }
            return lines.Count;

        }
        static async Task<String> SendData(String[] args)
        {
            // Main only calls this with four arguments, so this guard is a second check.
            if (args.Length != 4) return "";
            // Spaces are stripped and each value is URL-encoded, so '&' or '=' stays in its field.
            String title = args[0].Replace(" ", "");
            String content1 = args[1].Replace(" ", "");
            String content2 = args[2].Replace(" ", "");
            String content3 = args[3].Replace(" ", "");
            // Example: title "a b&c" becomes "ab&c" and is sent as "ab%26c".
            String url = (Environment.GetEnvironmentVariable("SIGNALS_URL") ?? "https://signals.example") + "/Comments/Setdata?title=" + Uri.EscapeDataString(title) + "&content1=" + Uri.EscapeDataString(content1) + "&content2=" + Uri.EscapeDataString(content2) + "&content3=" + Uri.EscapeDataString(content3);
            var httpClient = new HttpClient();
            // Sets a process-wide setting before the request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11
            | SecurityProtocolType.Tls12;

            // GetStringAsync throws on a failed or non-success response, and Main swallows it, so
            // the URL is then never printed.
            var response = await httpClient.GetStringAsync(new Uri(url));


            Console.WriteLine("url=" + url);

            // Waits for Enter only at a console, so an unattended run with redirected input ends.
            if (!Console.IsInputRedirected) Console.ReadLine();
            return response;


        }

    }

}
