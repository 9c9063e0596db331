/*
 * Collects log messages as color-tagged lines for on-screen display. The public Log picks a color
 * and emergency flag from the log type, stamps the local time and passes the text to the private
 * Log, which splits it into lines and adds to a running character count. Content returns a window
 * of lines, and RawContent strips the color tags from that window. With a positive capacity, every
 * Log that leaves the count above it raises an overflow event until Drop resets the buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts.Common;
using UnityEngine;

namespace Tools.Logger
{
    public class LogLinesBuffer
    {
        public const string EVENT_LOG_BUFFER_OVERFLOW = "LogLinebufer.EventBuferOverflow";
        private List<string> _buffer;
        /// <summary>
        /// Serves both as the list's initial capacity and as the character limit; zero or less
        /// turns off overflow checks.
        /// </summary>
        private readonly int _bufferCapacity;
        private StringBuilder _contentBuffer;
        /// <summary>
        /// Sum of the plain line lengths, leaving out the color markup and the split newlines.
        /// </summary>
        private int _bufferSize;

        public LogLinesBuffer(int bufferCapacity = 0)
        {
            _bufferCapacity = bufferCapacity;
            Init();
        }

        public int Length
        {
            get { return _buffer.Count; }
        }
        
        public bool IsEmpty
        {
            get { return Length == 0; }
        }

        private void Init()
        {
            _buffer = new List<string>(_bufferCapacity);
            _contentBuffer = new StringBuilder();
            _bufferSize = 0;
        }

        private void Log(string logTimeString, string message,  string color)
        {
            // The time stamp is added only if the message doesn't already start with it, so it
            // isn't stamped twice.
            message = message.StartsWith(logTimeString) ? message : logTimeString + message;
            foreach (string line in message.Split('\n'))
            {
                string coloredLine = string.Format("<color={0}>{1}</color>", color, line);
                _bufferSize += line.Length;
                _buffer.Add(coloredLine);
            }
            
            CheckBufferOverflow();
        }

        public bool Log(string condition, string stackTrace, LogType type)
        {
            string color = "#00ABD3";
            bool isEmergency = false;
            switch (type)
            {
                case LogType.Error:
                    color = "#FF0000";
                    isEmergency = true;
                    break;
                case LogType.Assert:
                    color = "#FFA100";
                    break;
                case LogType.Warning:
                    color = "#FFE900";
                    break;
                case LogType.Exception:
                    color = "#FF0000";
                    // The stack trace is added on new lines, so it becomes extra buffered lines.
                    condition += "\n" + stackTrace;
                    isEmergency = true;
                    break;
            }

            // Appends two more hex digits, giving eight, as in #FF0000DB, which is the form
            // RawContent's pattern matches.
            color += "DB";
            string logTimeString = Utils.F("[{0}] ", DateTime.Now.ToLongTimeString());
            Log(logTimeString, condition, color);
            
            return isEmergency;
        }

        public string Content(int screenHeightInLines, int offset)
        {
            if (offset < 0) offset = 0;
            _contentBuffer.Length = 0;
            for (int i = 0; i < screenHeightInLines; i++)
            {
                // With offset 5, a height of 3 and 6 lines stored, index 5 is added and index 6
                // stops the loop.
                int lineIndex = Mathf.Clamp(offset + i, 0, Length);
                if (lineIndex >= Length) break;
                _contentBuffer.AppendLine(_buffer[lineIndex]);
            }
            return _contentBuffer.ToString();
        }

        public string RawContent(int screenHeightInLines, int offset)
        {
            // The dot doesn't match a newline, so each line's tag pair is stripped separately.
            var regex = new Regex(@"<color=#.{8}>(.+)</color>");
            return regex.Replace(Content(screenHeightInLines, offset), "$1");
        }

        private void CheckBufferOverflow()
        {
            if (_bufferCapacity <= 0)
            {
                return;
            }
            if (_bufferSize > _bufferCapacity)
            {
                CommandsStreams.Main.OnNext(EVENT_LOG_BUFFER_OVERFLOW);
            }
        }
        
        /// <summary>
        /// Clears all lines and the character count, which ends repeated overflow events.
        /// </summary>
        public void Drop()
        {
            Init();
        }
    }
}
