/*
 * Downloads files over HTTP, with optional resume and progress shown in a WPF ProgressBar.
 * WebClientEx extends WebClient: when ResumeByte is set it adds a Range header, and it turns
 * response failures into a null response. Its static helpers send HEAD or GET requests.
 * FileDownloader owns one WebClientEx per download. When resuming, it fetches the rest of the file
 * into a "_resume" side file. DownloadFileCompleted then appends that file to the destination,
 * deletes it, stamps the destination with the server's Last-Modified time, disposes the client and
 * finally calls OnCompleteDelegate with Cookie. The static DownloadFileAsync resumes only when
 * that stamp matches the remote file.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Windows.Controls;
using System.Text;
using System.Collections.Specialized;

using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace PrinoNex
{
    //
    // Summary:
    //     A Class to Mark if download is resume download.
    //
    // Remarks:
    //     Private.
    class WebClientEx : WebClient
    {
        /// <summary>
        /// A byte offset. When it is positive, GetWebRequest asks the server only for bytes from
        /// this offset to the end. FileDownloader sets it to the length of the partial local file.
        /// </summary>
        public long ResumeByte { get; set; }
        public static bool WebClientExeDebug { get; set; }
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest r = base.GetWebRequest(address) as HttpWebRequest;
            // AddRange with a single offset sends a Range header covering everything from that
            // byte onward.
            if (ResumeByte > 0) r.AddRange(ResumeByte);
            return r;
        }
        /// <summary>
        /// Any failure returns null instead of throwing, so callers must test the response for
        /// null.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse r = null;
            try
            {
                r = base.GetWebResponse(request);
            }
            catch (Exception)
            {
                r = null;
            }
            return r;
        }
        
        /// <summary>
        /// Sends a HEAD request and returns true only when a response arrives. A null response
        /// causes an exception inside the try, so the result is false. lastModTime keeps the
        /// current time when the header is missing or cannot be parsed.
        /// </summary>
        public static bool GetFileInfo(string uri, out long fileSize, out DateTime lastModTime)
        {
            bool rc = false;
            fileSize = 0;
            lastModTime = DateTime.Now;
            using (WebClientEx wc = new WebClientEx())
            {
                try
                {
                    WebRequest req = wc.GetWebRequest(new Uri(uri));
                    req.Method = "HEAD";
                    WebResponse resp = wc.GetWebResponse(req);
                    // ContentLength can be -1 when the server sends no length.
                    fileSize = resp.ContentLength;
                    DateTime parsedTime = lastModTime;
                    // DownloadFileCompleted parses the header in the same way, so a file stamped
                    // there compares equal here in the static DownloadFileAsync.
                    if (DateTime.TryParse(resp.Headers["Last-Modified"], out parsedTime))
                        lastModTime = parsedTime;
                    resp.Close();
                    rc = true;
                }
                catch
                {
                }
            }
            return rc;
        }

        /// <summary>
        /// Returns the remote length from a HEAD request. The result is 0 when there is no response
        /// or an exception occurs, and can be -1 when the server sends no length.
        /// </summary>
        public static long GetFileSize(string uri)
        {
            long rc = 0;
            using (WebClientEx wc = new WebClientEx())
            {
                try
                {
                    WebRequest req = wc.GetWebRequest(new Uri(uri));
                    req.Method = "HEAD";
                    if (!string.IsNullOrEmpty(Global.ProxyUrl))
                    {
                        // The second argument bypasses the proxy for local addresses, and the
                        // credentials come from Global.
                        var proxy = new WebProxy(Global.ProxyUrl, true);
                        proxy.Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord);
                        req.Proxy = proxy;
                    }
                    WebResponse resp = wc.GetWebResponse(req);
                    if (resp != null)
                    {
                        rc = resp.ContentLength;
                        resp.Close();
                    }
                }
                catch
                {
                }
            }
            return rc;
        }

        /// <summary>
        /// Performs a GET with the given query. It returns the body decoded as UTF-8, or null when
        /// the body is empty. On failure it returns a text built from the exception message, stack
        /// trace and inner message, which callers cannot tell apart from a body by type.
        /// </summary>
        public static string SendRequest(string urladdress, string[] queries)
        {
            string responseString = null;
            using (WebClientEx wc = new WebClientEx())
            {
                if (!string.IsNullOrEmpty(Global.ProxyUrl))
                {
                    var proxy = new WebProxy(Global.ProxyUrl, true);
                    proxy.Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord);
                    wc.Proxy = proxy;
                }
                if (queries != null && queries.Length > 0)
                {
                    NameValueCollection nvc = new NameValueCollection();
                    foreach(var query in queries)
                    {
                        // Entries without '=' or starting with '=' are skipped. "a=b=c" splits at
                        // the first '=' into name "a" and value "b=c".
                        int i = query.IndexOf('=');
                        if (i > 0)
                            nvc.Add(query.Substring(0, i), query.Substring(i+1));
                    }
                    wc.QueryString = nvc;
                }
                try
                {
                    using (var ms = new MemoryStream())
                    {
                        using (Stream stream = wc.OpenRead(urladdress))
                        {
                            int i;
                            byte[] buffer = new byte[512];
                            do
                            {
                                // The final read returns 0, so zero bytes are written and the loop
                                // stops.
                                i = stream.Read(buffer, 0, buffer.Length);
                                ms.Write(buffer, 0, i);
                            } while (i > 0);
                        }
                        byte[] response = ms.ToArray();
                        if(response != null && response.Length > 0 )
                            responseString = Encoding.UTF8.GetString(response);
                    }
                }
                catch (Exception ex)
                {
                    var sb = new StringBuilder();
                    if (ex.Message != null)
                    {
                        sb.AppendLine(ex.Message);
                        sb.AppendLine();
                    }
                    if (ex.StackTrace != null)
                    {
                        sb.AppendLine(ex.StackTrace);
                    }
                    if (ex.InnerException != null)
                    {
                        sb.AppendLine();
                        if (ex.InnerException.Message != null)
                            sb.AppendLine(ex.InnerException.Message);
                    }
                    responseString = sb.ToString();
                }
            }
            return responseString;
    }
    }

    //
    // Summary:
    //     This Class downloads files with many methods.
    //
    // Remarks:
    //     This Class downloads asynchronous resumed.
    public class FileDownloader
    {
        public delegate void FileDownloadComplete(object cookie);

        private Uri _source;
        private string _destinationFile;
        /// <summary>
        /// The path the async transfer writes to: the destination itself for a full download, or
        /// the "_resume" side file when resuming. It is reset to null when the transfer completes.
        /// </summary>
        private string _downFile = null;
        private bool _completed;
        private bool _valid;
        /// <summary>
        /// Stays -1 until a progress event arrives. DownloadFileCompleted merges the side file only
        /// when this is positive.
        /// </summary>
        private long _totalBytes = -1;
        private ProgressBar _progress;
        private WebClientEx _wc;
        /// <summary>
        /// Called only after a completion that was not cancelled, and only after all cleanup has
        /// run.
        /// </summary>
        public FileDownloadComplete OnCompleteDelegate;

        public FileDownloader(Uri source, string destinationFile)
        {
            _source = source;
            _destinationFile = destinationFile;
        }

        public FileDownloader(string source, string destinationFile)
        {
            _source = new Uri(source);
            _destinationFile = destinationFile;
        }

        public Uri Uri { get { return _source; } }

        public string LocalFile { get { return _destinationFile; } } 

        public bool Completed { get { return _completed; } }

        public bool Valid { get { return _valid; } }

        public bool IsBusy { get { return _wc != null && _wc.IsBusy; } }

        public object Cookie { get; set; } 

        /// <summary>
        /// A blocking download straight to the destination. Valid and Completed are set whether or
        /// not it succeeds, and the result is true only when DownloadFile did not throw.
        /// </summary>
        public bool Download()
        {
            bool rc = false;
            _wc = new WebClientEx();
            if (_wc != null)
            {
                try
                {
                    _wc.DownloadFile(_source, _destinationFile);
                    _valid = rc = true;
                }
                catch { _valid = rc = false; }
                _completed = true;
            }
            return rc;
        }

        /// <summary>
        /// Only starts the transfer and returns true once it is under way. Valid and the final file
        /// are settled later in DownloadFileCompleted.
        /// </summary>
        private bool DownloadFileAsync(ProgressBar progress, bool resume)
        {
            bool rc = false;
            _progress = progress;
            _wc = new WebClientEx();
            if (_wc != null)
            {
                _downFile = _destinationFile;
                // A resume needs an existing, non-empty file. Otherwise the whole file is
                // downloaded over the destination.
                if (resume && File.Exists(_destinationFile))
                {
                    var fileInfo = new FileInfo(_destinationFile);
                    if (fileInfo.Length > 0)
                    {
                        // For example, an existing 4000-byte file sets ResumeByte to 4000, and the
                        // server's reply from byte 4000 onward goes into the side file, not the
                        // destination.
                        _downFile = _destinationFile + "_resume";
                        _wc.ResumeByte = fileInfo.Length;
                    }
                }
                try
                {
                    _wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                    _wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                    _wc.DownloadFileAsync(_source, _downFile);
                    rc = true;
                }
                catch { _valid = rc = false; _completed = true; }
            }
            return rc;
        }

        public bool DownloadAsync(ProgressBar progress)
        {
            return DownloadFileAsync(progress, false);
        }

        public bool ResumeDownloadAsync(ProgressBar progress)
        {
            return DownloadFileAsync(progress, true);
        }

        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _totalBytes = e.TotalBytesToReceive;
            if (_progress != null)
            {
                // Resume Download need specific CalculateSequence
                if (_wc != null && _wc.ResumeByte > 0 && _totalBytes != 0) 
                {
                    // TotalBytesToReceive counts only the remaining part here. With ResumeByte
                    // 4000, 6000 bytes left and 3000 received, the bar shows 100*7000/10000 = 70.
                    _progress.Value = (int)(100 * (_wc.ResumeByte + e.BytesReceived) / (_wc.ResumeByte + _totalBytes));
                }
                else
                {
                    // For a full download, WebClient's own percentage is used.
                    _progress.Value = e.ProgressPercentage;
                }
            }
        }

        void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The callback is held back to the end, so it sees Completed set and the client
            // already disposed.
            bool asyncEndMethodRequired = false;
            if (e.Cancelled)
            {
                _valid = false;
            }
            else
            {
                if (_progress != null)
                {
                    _progress.Value = 100;
                }
                if (OnCompleteDelegate != null)
                    asyncEndMethodRequired = true;
                _valid = e.Error == null;
            }

            // When resuming, the side file is appended to the destination if both exist and a
            // progress event reported a positive size.
            if (_downFile != null && _downFile != _destinationFile)
            {
                try
                {
                    FileInfo lfile = new FileInfo(_destinationFile);
                    FileInfo rfile = new FileInfo(_downFile);
                    if (lfile.Exists && rfile.Exists && _totalBytes > 0)
                    {
                        using (FileStream lfs = lfile.Open(FileMode.Append, FileAccess.Write, FileShare.None))
                        {
                            if (lfs != null)
                            {
                                using (FileStream rfs = rfile.OpenRead())
                                {
                                    if (rfs != null)
                                    {
                                        int readed = 0;
                                        byte [] rbytes = new byte[2048];
                                        // Copies in 2048-byte chunks until a read returns fewer
                                        // bytes than the buffer holds.
                                        do
                                        {
                                            readed = rfs.Read(rbytes, 0, rbytes.Length);
                                            lfs.Write(rbytes, 0, readed);
                                        } while (readed == rbytes.Length);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // An I/O failure while merging marks the download invalid.
                    _valid = false;
                }
                finally
                {
                    try
                    {
                        // The side file is deleted even when the merge was skipped.
                        if(File.Exists(_downFile))
                            File.Delete(_downFile);
                    }
                    catch
                    {
                    }
                }
            }
            _downFile = null;

            if (_wc != null)
            {
                if (_destinationFile != null && _destinationFile.Length > 0 && File.Exists(_destinationFile))
                {
                    try
                    {
                        // Stamping the destination with the server's Last-Modified time lets a
                        // later DownloadFileAsync call treat the file as current and resume it.
                        if (_wc.ResponseHeaders != null)
                        {
                            var lastModified = _wc.ResponseHeaders.Get("Last-Modified");
                            var lastModifiedTime = DateTime.Now;
                            if (DateTime.TryParse(lastModified, out lastModifiedTime))
                            {
                                File.SetLastWriteTime(_destinationFile, lastModifiedTime);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Removing a new delegate instance works because delegate equality compares the
                // target and method.
                _wc.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                _wc.DownloadFileCompleted -= new AsyncCompletedEventHandler(DownloadFileCompleted);
                _wc.Dispose();
                _wc = null;
            }
            _completed = true;
            if (asyncEndMethodRequired)
                OnCompleteDelegate(Cookie);
        }

        /// <summary>
        /// The transfer then completes as cancelled, which sets Valid to false and skips
        /// OnCompleteDelegate.
        /// </summary>
        public void CancelAsync()
        {
            if (_wc != null)
            {
                _wc.CancelAsync();
            }
        }

        public static bool DownloadFile(string source, string destinationFile)
        {
            FileDownloader downloader = new FileDownloader(source, destinationFile);
            return (downloader != null && downloader.Download());
        }

        /// <summary>
        /// Sets Cookie to the downloader itself, so the callback receives this object. Returns null
        /// when the transfer could not be started.
        /// </summary>
        public static FileDownloader DownloadFileAsync(string source, string destinationFile,
                            ProgressBar progress, FileDownloadComplete onComplete)
        {
            FileDownloader downloader = new FileDownloader(source, destinationFile);
            if (downloader != null && onComplete != null) { 
                downloader.Cookie = downloader;
                downloader.OnCompleteDelegate = onComplete;
            }
            if (downloader != null)
            {
                // If File is different from local and current remote, Download completely not resume.
                bool isCurrent = false;
                long fileSize = 0;
                DateTime modifyTime = DateTime.Now;
                try
                {
                    var fi = new FileInfo(destinationFile);
                    if (fi.Exists)
                    {
                        if(WebClientEx.GetFileInfo(source, out fileSize, out modifyTime))
                        {
                            // Equal times mean the local file was stamped from this remote
                            // version, so the rest of it is fetched. Any difference, or a failed
                            // HEAD request, leads to a full download that replaces the file.
                            if (fi.LastWriteTime == modifyTime)
                                isCurrent = true;// Length is not compared: with Gzip support the remote file is always smaller than the local one.
                        }
                    }
                }
                catch { }

                if (isCurrent)
                {
                    if (downloader.ResumeDownloadAsync(progress)) return downloader;
                }
                else 
                { 
                    if (downloader.DownloadAsync(progress)) return downloader;
                }
            }
            return null;
        }

        /// <summary>
        /// Always attempts a resume, with no check against the remote modification time.
        /// </summary>
        public static FileDownloader ResumeDownloadFileAsync(string source, string destinationFile,
                            ProgressBar progress, FileDownloadComplete onComplete)
        {
            FileDownloader downloader = new FileDownloader(source, destinationFile);
            if (downloader != null && onComplete != null)
            {
                downloader.Cookie = downloader;
                downloader.OnCompleteDelegate = onComplete;
            }
            if (downloader != null && downloader.ResumeDownloadAsync(progress)) return downloader;
            return null;
        }
    }
}
