// Stand-in for the FTDI USB reader chip and its driver (a device), for running the readers without hardware.
// The frames the device sends come from FTDI_FRAMES, read when the reader is opened:
// frames separated by ';', each either hex bytes (spaces allowed) or "text:" followed by UTF-8 text.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace FTDIDriver
{
    public class FTDIReader
    {
        private const string TextPrefix = "text:";

        private readonly object _sync = new object();
        private readonly List<string> _frames = new List<string>();
        private int _nextFrame;
        private bool _capturing;
        private bool _closed;

        public event EventHandler<DataCapturedEventArgs> DataCaptured;
        public event EventHandler<ExceptionOccuredEventArgs> ExceptionOccured;

        internal FTDIReader(string frames)
        {
            foreach (var frame in frames.Split(';'))
            {
                if (frame.Trim().Length > 0)
                {
                    _frames.Add(frame);
                }
            }
        }

        /// <summary>
        /// True from StartCapture until StopCapture (or CloseReader).
        /// </summary>
        public bool CurrentState
        {
            get
            {
                lock (_sync)
                {
                    return _capturing;
                }
            }
        }

        /// <summary>
        /// Delivers the next frame through DataCaptured on the calling thread. When no frame is left
        /// it waits up to timeout ms and raises ExceptionOccured("TIMEOUT") unless StopCapture comes first.
        /// </summary>
        public void StartCapture(int timeout)
        {
            string frame = null;
            int frameNumber = 0;
            bool closed;
            lock (_sync)
            {
                closed = _closed;
                if (!closed)
                {
                    _capturing = true;
                    if (_nextFrame < _frames.Count)
                    {
                        frame = _frames[_nextFrame];
                        _nextFrame++;
                        frameNumber = _nextFrame;
                    }
                }
            }

            if (closed)
            {
                RaiseException("READER_CLOSED");
                return;
            }

            if (frame != null)
            {
                Deliver(frame, frameNumber);
                return;
            }

            lock (_sync)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (_capturing)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    Monitor.Wait(_sync, left);
                }
                if (!_capturing)
                {
                    return;
                }
            }

            RaiseException("TIMEOUT");
        }

        public void StopCapture()
        {
            lock (_sync)
            {
                _capturing = false;
                Monitor.PulseAll(_sync);
            }
        }

        public void CloseReader()
        {
            lock (_sync)
            {
                _capturing = false;
                _closed = true;
                Monitor.PulseAll(_sync);
            }
        }

        private void Deliver(string frame, int number)
        {
            byte[] data;
            var trimmed = frame.TrimStart();
            if (trimmed.StartsWith(TextPrefix, StringComparison.Ordinal))
            {
                data = Encoding.UTF8.GetBytes(trimmed.Substring(TextPrefix.Length));
            }
            else
            {
                data = ParseHex(trimmed);
                if (data == null)
                {
                    RaiseException(string.Format("Frame {0} is not valid hex: \"{1}\"", number, frame));
                    return;
                }
            }

            DataCaptured?.Invoke(this, new DataCapturedEventArgs(data));
        }

        private static byte[] ParseHex(string text)
        {
            var digits = new StringBuilder();
            foreach (var c in text)
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (!Uri.IsHexDigit(c))
                {
                    return null;
                }
                digits.Append(c);
            }

            if (digits.Length == 0 || digits.Length % 2 != 0)
            {
                return null;
            }

            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }
            return bytes;
        }

        private void RaiseException(string message)
        {
            ExceptionOccured?.Invoke(this, new ExceptionOccuredEventArgs(message));
        }
    }
}
