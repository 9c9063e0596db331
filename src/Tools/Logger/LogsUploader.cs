/*
 * Uploads every file in the logs folder over HTTP POST, at most one file per second, and deletes
 * each file once the server returns the expected success text. A static singleton holds a Mutex so
 * that only one pass runs at a time, and UploadAsync queues that pass on the thread pool. Each
 * file is decrypted through the given saver, split into UTF-8 Base64 batches, and sent as numbered
 * form fields in a single request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ServerSide;
using UnityEngine;

namespace Tools.Logger
{
    public class LogsUploader
    {
        private static LogsUploader _instatnce;
        
        private readonly string _url;
        /// <summary>
        /// Compared with the whole response body by exact string equality, so any extra whitespace
        /// or field counts as failure.
        /// </summary>
        private const string SUCCESSFULLY_UPLOAD_RESPONSE = "Array\n(\n    [status] => 1\n)\n";

        private Mutex _mutex;

        static LogsUploader()
        {
            _instatnce = new LogsUploader();
        }

        private const int ENCODED_BATCH_SIZE = 72000;
        private const double BASE64_ENCODEING_SIZE_EXPAND_COEFFICIENT = 0.75; // 72kb / 54kb (400 строк логов)
        private readonly int _decodedBatchSize;

        private LogsUploader()
        {
            _mutex = new Mutex();
            _url = $"http://{AuthServer.DomainName}proj/pub/client_api.php";
            // 54000 ASCII characters encode to exactly 72000 Base64 characters (54000 / 3 × 4),
            // matching ENCODED_BATCH_SIZE; multi-byte UTF-8 characters make a batch longer.
            _decodedBatchSize = 54000;
        }

        public static LogsUploader Instance => _instatnce;

        public void Upload(string logsFolder, LogSaverBase logSaver)
        {
            // A zero timeout means a second caller returns at once instead of waiting.
            if (!_mutex.WaitOne(0))
            {
                Debug.LogWarning($"[logger] Logs already uploading, u can't do it twice");
                return;
            }
            else
            {
                UploadLogFiles(logsFolder, logSaver);
            }
            _mutex.ReleaseMutex();
        }

        public void UploadAsync(string logsFolder, LogSaverBase logSaver)
        {
            try
            {
                // The work item runs Upload on a pool thread, so this catch sees only queuing
                // errors, not failures inside the upload.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Upload(logsFolder, logSaver);
                });
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
        
        private void UploadLogFiles(string logsFolder, LogSaverBase logSaver)
        {
            // Every file is listed regardless of extension. Load throws for non-.log files, the
            // loop catches and logs that, and such files stay to be tried again on each pass.
            var files = Directory.GetFiles(logsFolder);
            foreach (var file in files)
            {
                try
                {
                    var curTime = DateTime.UtcNow;
                    UploadLogFile(file, logSaver);
                    var afterTime = DateTime.UtcNow;
                    var timeSpent = afterTime - curTime;
                    // Pads each file to at least one second: a 300 ms upload sleeps 700 ms, and a
                    // 1200 ms upload does not sleep.
                    var sleepTime = (int) (1000 - timeSpent.TotalMilliseconds);
                    if (sleepTime > 0)
                    {
                        Thread.Sleep(sleepTime);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Выгружает отдельный файл с логом на сервер
        /// </summary>
        /// <param name="filePath">путь к файлу, из которого отправляется лог</param>
        private void UploadLogFile(string filePath, LogSaverBase logSaver)
        {
            FileInfo logFile = new FileInfo(filePath);
            var logs = logSaver.Load(logFile);
            var status = SendLogToServer(logs);
            
            if(status.State)
            {
                // The local file is deleted only after a success response; files that fail remain
                // for the next pass.
                File.Delete(filePath);
                Debug.Log($"<color=green>[logger] Log: {logFile.Name}</color>\nURL: {_url}\nUpload status: {status.State}\nmessage: {status.Message}");
            }
            else
            {
                Debug.LogError($"<color=red>[logger] Log: {logFile.Name}</color>\nupload status: {status.State}\nmessage: {status.Message}");
            }
        }
        
        private LoggerActionResult SendLogToServer(string logs)
        {
            var userInfo = UserInfo.GetUserInfo();
            var batches = SplitTextToBase64Batches(logs);
            var sb = new StringBuilder();
            // Batch indexes in the form body start at 1. Base64 '+', '/' and '=' are percent-encoded
            // in the form-urlencoded body.
            sb.AppendFormat("debug=1&action=Service:uploadLog&uid={0}", userInfo.UserId);
            for (int i = 0; i < batches.Length; ++i)
            {
                var batch = batches[i];
                // All batches go into one request body, so a large log becomes one large POST
                // rather than several.
                sb.AppendFormat("&data[data][{0}][log]={1}", i + 1,
                    batch.Replace("+", "%2B").Replace("/", "%2F").Replace("=", "%3D"));
            }
            string body = sb.ToString();
            var content = Encoding.UTF8.GetBytes(body);
            // Building the request already opens the connection and writes the body, so errors at
            // that stage escape this method's try and reach the per-file catch.
            var request = CreateLogUploadRequestPost(content);
            try
            {
                return UploadLogToServer(request);
            }
            catch (Exception e)
            {
                return new LoggerActionResult(false, e.Message);
            }
        }
        
        private HttpWebRequest CreateLogUploadRequestPost(byte[] content)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(_url);

            request.Method = "POST";
            request.ContentLength = content.Length;
            request.ContentType = "application/x-www-form-urlencoded;charset=\"utf-8\"";

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(content, 0, content.Length);
            }
            return request;
        }

        private LoggerActionResult UploadLogToServer(HttpWebRequest request)
        {
            // GetResponse throws WebException for HTTP error statuses, and SendLogToServer turns
            // that into a failed result.
            var response = (HttpWebResponse)request.GetResponse();
            string body;
            using (var sr = new StreamReader(response.GetResponseStream()))
            {
                body = sr.ReadToEnd();
            }
            var state = body == SUCCESSFULLY_UPLOAD_RESPONSE;
            return new LoggerActionResult(state, body);
        }

        /// <summary>
        /// Разбивает текст на части
        /// </summary>
        private string[] SplitTextToBase64Batches(string logs)
        {
            // An empty log gives no batches, so the POST carries only the debug, action and uid
            // fields.
            if (logs.Length == 0)
            {
                return new string[0];
            }

            // Ceiling division: 120000 characters give 2 full batches plus a 12000-character
            // remainder, so 3 batches.
            int batchCount = (logs.Length / _decodedBatchSize);
            bool haveNotFullLastBatch = logs.Length % _decodedBatchSize > 0;
            
            batchCount += haveNotFullLastBatch ? 1 : 0;
            string[] batches = new string[batchCount];

            // Fills every batch but the last at full size. The last takes what remains, from 1 to
            // _decodedBatchSize characters; with 120000 characters it starts at 108000.
            for (int batchIndex = 0; batchIndex < batchCount - 1; batchIndex++)
            {
                int startIndex = batchIndex * _decodedBatchSize;
                string batch = logs.Substring(startIndex, _decodedBatchSize);
                batches[batchIndex] = ConvertToBase64String(batch);
            }

            int copyBatchStartIndex = (batchCount - 1) * _decodedBatchSize;
            int copyBatchSize = logs.Length - copyBatchStartIndex;
            var lastBatch = logs.Substring(copyBatchStartIndex, copyBatchSize);
            batches[batchCount - 1] = ConvertToBase64String(lastBatch);
            return batches;
        }
        
        private string ConvertToBase64String(string stringToEncode)
        {
            // Each batch is encoded on its own, so each Base64 string decodes separately to its
            // own UTF-8 text.
            var stringBytes = Encoding.UTF8.GetBytes(stringToEncode);
            return Convert.ToBase64String(stringBytes);
        }
    }
}
