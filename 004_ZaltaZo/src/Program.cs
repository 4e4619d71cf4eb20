/*
 * Updates a client application from a web server by comparing a locally stored version number with
 * one published remotely. Main reads the base URL, archive name, client process name and current
 * version from config.ini. It downloads version.txt into version.ini and reads the remote version
 * from it. When the remote version is higher, it kills the client, downloads and extracts the
 * archive over the working directory, records the new version and restarts the client. Any
 * exception is printed to the console instead of ending the program abnormally.
 */
namespace ZaltaZo
{
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading;
    
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                IniFile file = new IniFile(Environment.CurrentDirectory + "/config.ini");
                string str = file.ReadString("NETWORK", "URL", "");
                string str2 = file.ReadString("NETWORK", "FileName", "");
                string str3 = file.ReadString("NETWORK", "ClientName", "");
                int num = file.ReadInt("NETWORK", "Version", 0);
                Console.WriteLine("正在检测最新版本...");
                HttpDownloadFile(str + "version.txt", "version.ini");
                IniFile file2 = new IniFile(Environment.CurrentDirectory + "/version.ini");
                int num2 = file2.ReadInt("NETWORK", "Version", 0);
                Console.WriteLine("最新版本号是" + num2);
                // Only a strictly higher remote number triggers an update, so equal numbers, such
                // as 5 and 5, take the up-to-date branch.
                if (num2 > num)
                {
                    Console.WriteLine("正在关闭客户端进程!");
                    foreach (Process process in Process.GetProcesses())
                    {
                        if (process.ProcessName == str3)
                        {
                            process.Kill();
                        }
                    }
                    // Process.Kill does not wait for the process to exit, so this pause gives it
                    // time to release its files before they are overwritten.
                    Thread.Sleep(500);
                    Console.WriteLine("正在下载更新文件...");
                    HttpDownloadFile(str + str2, str2);
                    Thread.Sleep(500);
                    Console.WriteLine("更新文件下载完成!");
                    FastZip zip = new FastZip();
                    Console.WriteLine("正在更新文件!");
                    zip.ExtractZip(Environment.CurrentDirectory + "/" + str2, Environment.CurrentDirectory, "");
                    Thread.Sleep(500);
                    Console.WriteLine("更新完成!");
                    // The version is saved only after extraction returns, so a failed download or
                    // extraction leaves the old number and the update is retried on the next run.
                    file.WriteInt("NETWORK", "Version", num2);
                    Console.WriteLine("正在打开客户端进程!");
                    Process.Start(Environment.CurrentDirectory + "/" + str3 + ".exe");
                    Thread.Sleep(500);
                }
                else
                {
                    Console.WriteLine("已经是最新版本!");
                    Thread.Sleep(0x3e8);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }
        
        private static void HttpDownloadFile(string sourceUri, string targetFileName)
        {
            long contentLength = 0L;
            // Nothing is written when the check fails, so any target file from an earlier run is
            // left as it was.
            if (IsWebResourceAvailable(sourceUri))
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(sourceUri);
                try
                {
                    HttpWebResponse response;
                    request.Method = "HEAD";
                    response = (HttpWebResponse) request.GetResponse();
                    contentLength = response.ContentLength;
                    // For example, a ContentLength of 1500 gives 1500 / 1024 ≈ 1.46, which rounds
                    // up to 2 KB.
                    Console.WriteLine("文件大小: " + Math.Ceiling((double) (contentLength / 1024f)) + "KB");
                    response.Close();
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
                // The target file is created or truncated before the GET is sent, so a failed
                // transfer leaves it empty or partial.
                using (FileStream stream = new FileStream(targetFileName, FileMode.Create))
                {
                    try
                    {
                        HttpWebRequest request2 = (HttpWebRequest) WebRequest.Create(sourceUri);
                        using (Stream responseStream = request2.GetResponse().GetResponseStream())
                        {
                            byte[] buffer = new byte[0x200];
                            // The loop copies 512-byte chunks until Read returns 0 at the end of
                            // the stream.
                            for (int i = responseStream.Read(buffer, 0, buffer.Length); i > 0; i = responseStream.Read(buffer, 0, buffer.Length))
                            {
                                stream.Write(buffer, 0, i);
                            }
                            responseStream.Close();
                        }
                    }
                    catch (Exception exception2)
                    {
                        Console.WriteLine(exception2.ToString());
                    }
                }
            }
            else
            {
                Console.WriteLine("指定的资源无效！");
            }
        }
        
        /// <summary>
        /// A HEAD request with a 30-second timeout counts as available only on status 200. Statuses
        /// that make GetResponse throw a WebException, such as 404, return false, while other
        /// exception types propagate to the caller.
        /// </summary>
        public static bool IsWebResourceAvailable(string uri)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                request.Method = "HEAD";
                request.Timeout = 0x7530;
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                HttpStatusCode statusCode = response.StatusCode;
                response.Close();
                return (statusCode == HttpStatusCode.OK);
            }
            catch (WebException exception)
            {
                Trace.Write(exception.Message);
                return false;
            }
        }
    }
}
