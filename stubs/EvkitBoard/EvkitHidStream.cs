// Stand-in for the HidSharp stream of the EVKIT comboard: each report written goes to the simulated
// board, and its reply (if any) is queued for the next Read, as a real HID input report would be.
namespace EvkitBoard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using HidSharp;

    /// <summary>
    /// One open stream to a simulated board. A Read with no reply queued waits ReadTimeout and
    /// then throws TimeoutException, like HidSharp does.
    /// </summary>
    public class EvkitHidStream : HidStream
    {
        #region ** fields
        private readonly SimulatedBoard _board;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private int _readTimeout = 3000;
        private int _writeTimeout = 3000;
        #endregion

        #region ** ctor
        public EvkitHidStream(EvkitHidDevice device, SimulatedBoard board)
            : base(device)
        {
            _board = board;
        }
        #endregion

        #region ** HidStream
        public override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_replies.Count == 0 || !_board.Attached)
            {
                Thread.Sleep(Math.Max(0, _readTimeout));
                throw new TimeoutException("No input report from the board.");
            }
            byte[] reply = _replies.Dequeue();
            int length = Math.Min(count, reply.Length);
            Array.Copy(reply, 0, buffer, offset, length);
            return length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!_board.Attached)
            {
                throw new IOException("The board is not connected.");
            }
            byte[] report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            byte[] reply = _board.HandleReport(report);
            if (reply != null)
            {
                _replies.Enqueue(reply);
            }
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
