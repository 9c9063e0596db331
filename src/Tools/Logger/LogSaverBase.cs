/*
 * Base for log savers: on construction it creates a logs folder under
 * Application.persistentDataPath, and it offers file-writing helpers. The string and byte
 * overloads both feed into the delegate overload. That overload creates the file, runs the writer,
 * and reports the path on success or the exception message on failure.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Tools.Logger
{
    public abstract class LogSaverBase
    {
        protected const string LOG_FILE_EXTENSION = ".log";
        /// <summary>
        /// Evaluated once, when the class is initialized.
        /// </summary>
        public static readonly string LogsFolder = $"{Application.persistentDataPath}/Evo2-Logs";

        protected LogSaverBase()
        {
            if (!Directory.Exists(LogsFolder))
            {
                Directory.CreateDirectory(LogsFolder);
            }
        }

        public abstract LoggerActionResult Save(LogLinesBuffer logLineBuffer);

        /// <summary>
        /// Загружает логи из файла по указанному пути
        /// </summary>
        public abstract string Load(FileInfo file);
        
        protected LoggerActionResult WriteLogsToFile(string logsString, string filePath, Encoding encoding = null)
        {
            return encoding == null ?
                WriteLogsToFile(new UTF8Encoding().GetBytes(logsString), filePath) :
                WriteLogsToFile(encoding.GetBytes(logsString), filePath);
        }

        protected LoggerActionResult WriteLogsToFile(byte[] logsBytes, string filePath)
        {
            return WriteLogsToFile(stream =>
            {
                stream.Write(logsBytes, 0, logsBytes.Length);
            }, filePath);
        }

        protected LoggerActionResult WriteLogsToFile(Action<FileStream> writer, string filePath)
        {
            try
            {
                // Создаем файл для лога, записываем его в файл в папку логов, закрываем файл
                using (FileStream fileStream = File.Create(filePath))
                {
                    // Записываем данные в поток, куда следует (if writing data to file, fileStream)
                    writer(fileStream);

                    // Returning inside using still disposes the stream, so the file is closed
                    // before the caller sees success. File.Create truncates any existing file at
                    // the same path.
                    return new LoggerActionResult(true, filePath);
                }
            }
            catch (Exception e)
            {
                // Covers both creation failures, such as a missing folder, and exceptions thrown
                // by the writer.
                return new LoggerActionResult(false, e.Message);
            }
        }
    }
}
