/*
 * Builds the request URL from the configured server and the endpoint's path, then posts one
 * multipart body made of the metadata fields, the transfer id and a FileContent part for each
 * file. While HttpClient writes the body, each FileContent streams its file in chunks and calls
 * AddBytes, which keeps a running total and passes it to ReportBytes. ReportBytes turns the total
 * into a percentage of the size summed in the constructor and reports only when that percentage
 * changes. The answer is parsed as an ApiResult, and every failure path except cancellation goes
 * through Fail, which also reports the error to the progress view. bytesUploaded and lastPercent
 * belong to one instance and are updated with Interlocked.
 */
using Newtonsoft.Json;
using OutlookAddIn1.Progress;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// Posts the files and the metadata of one transfer to the server as multipart/form-data: one
    /// field per metadata key, a field "transferId" and one part "file" per file. The files are
    /// streamed from disk, reporting the bytes sent so far; the server answers with an ApiResult.
    /// </summary>
    public class UploadManager
    {
        private const string HTTPS = "https://";
        /// <summary>
        /// Size of each chunk read from a file and written to the request, and of the FileStream's
        /// own buffer.
        /// </summary>
        private const int BUFFER_SIZE = 81920;

        /// <summary>
        /// One HttpClient shared by all uploads, as in APIManager. It has no timeout, because a
        /// large upload takes as long as it takes; the CancellationToken stops it.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly UploadModel uploadModel;
        private readonly IProgress<ProgressModel> progress;
        private readonly CancellationToken cancellationToken;
        private readonly long totalFileSize;
        private long bytesUploaded;
        /// <summary>
        /// Starts below any real percentage (0 to 100), so the first report always goes through.
        /// </summary>
        private long lastPercent = -1;

        public UploadManager(UploadModel uploadModel) : this(uploadModel, null, CancellationToken.None)
        {
        }

        public UploadManager(UploadModel uploadModel, IProgress<ProgressModel> progress, CancellationToken cancellationToken)
        {
            this.uploadModel = uploadModel;
            this.progress = progress;
            this.cancellationToken = cancellationToken;
            // Uses the sizes measured when each UploadFile was made; this is the denominator of
            // every percentage.
            this.totalFileSize = uploadModel.Files.Sum(file => file.Size);
        }

        /// <summary>
        /// Success carries the server's value. A refusal by the server carries its message, which
        /// the progress view shows as well; a cancelled upload gives an empty message.
        /// </summary>
        public async Task<Result<string>> upload(EndPoint endPoint)
        {
            string url = HTTPS + Config.Instance.Server + GetPath(endPoint);
            EventLogger.LogInfo("Uploading " + uploadModel.Files.Count + " files (" + totalFileSize + " bytes) to " + url, uploadModel.TransferId);
            try
            {
                using (MultipartFormDataContent content = CreateContent())
                using (HttpResponseMessage response = await httpClient.PostAsync(url, content, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status is checked, so an error status that
                    // carries an ApiResult still yields the server's message.
                    string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ApiResult apiResult = ParseApiResult(responseString);

                    // Both a 2xx status and Success are needed; a 2xx answer whose body does not
                    // parse counts as a refusal.
                    if (response.IsSuccessStatusCode && apiResult != null && apiResult.Success)
                    {
                        // Moves the progress to 100% if the chunk reports have not reached it yet,
                        // for example when there are no files and the total is 0.
                        ReportBytes(totalFileSize);
                        EventLogger.LogInfo("Upload accepted by the server.", uploadModel.TransferId);
                        return Result<string>.Success(apiResult.Value ?? string.Empty);
                    }

                    EventLogger.LogError("Upload refused by the server with status " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + responseString, uploadModel.TransferId);
                    string message = apiResult != null && !string.IsNullOrEmpty(apiResult.ErrorMessage)
                        ? apiResult.ErrorMessage
                        : Text.serverErrorInvalidResponse;
                    return Fail(message);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                EventLogger.LogInfo("Upload cancelled.", uploadModel.TransferId);
                return Result<string>.Error(string.Empty);
            }
            catch (Exception e)
            {
                EventLogger.LogError("Upload failed: " + e.Message + e.StackTrace, uploadModel.TransferId);
                // The SSL check runs first and walks the inner exceptions, because an SSL failure
                // can arrive wrapped in an HttpRequestException and would otherwise get
                // noConnectionError. The match is case-sensitive.
                for (Exception inner = e; inner != null; inner = inner.InnerException)
                {
                    if (inner.Message.Contains("SSL"))
                    {
                        return Fail(Text.sslError);
                    }
                }
                if (e is HttpRequestException || e is WebException)
                {
                    return Fail(Text.noConnectionError);
                }
                return Fail(Text.filesNotSentError);
            }
        }

        private static string GetPath(EndPoint endPoint)
        {
            switch (endPoint)
            {
                case EndPoint.NTA7516_SEND:
                    return "/CaldeDor/api/nta7516/send";
                default:
                    // Every endpoint other than NTA7516_SEND, which here means
                    // SEND_OUTLOOK_TRANSFER, goes to the transfer upload.
                    return "/CaldeDor/api/transfer/upload";
            }
        }

        private MultipartFormDataContent CreateContent()
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            if (uploadModel.Metadata != null)
            {
                foreach (var field in uploadModel.Metadata)
                {
                    // A null metadata value is sent as an empty field instead of being left out.
                    content.Add(new StringContent(field.Value ?? string.Empty), field.Key);
                }
            }
            content.Add(new StringContent(uploadModel.TransferId ?? string.Empty), "transferId");
            foreach (UploadFile file in uploadModel.Files)
            {
                // Every file uses the same part name "file". The third argument is the name the
                // server sees, which can differ from the local path's name.
                content.Add(new FileContent(this, file.Path), "file", file.Filename);
            }
            return content;
        }

        private static ApiResult ParseApiResult(string responseString)
        {
            try
            {
                // A body that is not valid JSON makes this throw; upload then treats the resulting
                // null as a refusal.
                return JsonConvert.DeserializeObject<ApiResult>(responseString);
            }
            catch (Exception e)
            {
                EventLogger.LogError("The upload response is not an ApiResult: " + e.Message);
                return null;
            }
        }

        private Result<string> Fail(string message)
        {
            progress?.Report(ProgressModel.Error(message));
            return Result<string>.Error(message);
        }

        private void AddBytes(int count)
        {
            // Interlocked.Add returns the new total, so each chunk reports the running total over
            // all files, not just its own count.
            ReportBytes(Interlocked.Add(ref bytesUploaded, count));
        }

        /// <summary>
        /// Reports only when the percentage changes, so a large file does not flood the view.
        /// </summary>
        private void ReportBytes(long bytes)
        {
            // Caps the count at the total, so the percentage never goes above 100.
            bytes = Math.Min(bytes, totalFileSize);
            // With a total of 200 and 150 bytes sent this gives 75; a total of 0 gives 100 instead
            // of dividing by zero.
            long percent = totalFileSize > 0 ? bytes * 100 / totalFileSize : 100;
            // Exchange stores the new percentage and returns the old one. If lastPercent is 74 and
            // a chunk brings it to 75, a report goes out; a later chunk that stays at 75 sends
            // nothing.
            if (progress != null && Interlocked.Exchange(ref lastPercent, percent) != percent)
            {
                progress.Report(new ProgressModel(bytes));
            }
        }

        /// <summary>
        /// A file part that streams the file in chunks, counting what it writes and stopping when
        /// the upload is cancelled.
        /// </summary>
        private class FileContent : HttpContent
        {
            private readonly UploadManager uploadManager;
            private readonly string path;

            public FileContent(UploadManager uploadManager, string path)
            {
                this.uploadManager = uploadManager;
                this.path = path;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                CancellationToken token = uploadManager.cancellationToken;
                // Opened for asynchronous reads with FileShare.Read, so other readers can still
                // open the file while it is sent.
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, true))
                {
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int read;
                    // The token goes to both the read and the write, so a cancel stops the
                    // transfer mid-file with an OperationCanceledException that upload catches.
                    while ((read = await file.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                        // Counted after the write, so the total only grows by bytes already handed
                        // to the request stream.
                        uploadManager.AddBytes(read);
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // The length is read from disk again when the request is built. Because it is
                // known up front, the multipart body can be given an overall length.
                length = new FileInfo(path).Length;
                return true;
            }
        }
    }
}
