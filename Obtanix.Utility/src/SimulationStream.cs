/*
 * Acts as an in-memory pipe between writer and reader threads, built on one MemoryStream buffer.
 * Writes append at a write cursor and reads consume from a read cursor, both under one lock. Each
 * call moves the shared Position to its own cursor before using the base stream, then saves it
 * back. Reads block until a write pulses the lock or Close wakes them. Length reports the unread
 * byte count, and Flush can reset the buffer for reuse.
 */
using System.IO;
using System.Threading;

namespace Obtanix.Utility
{
    public class SimulationStream : MemoryStream
    {
        /// <summary>
        /// Guards both cursors and the base Position, and is also the monitor that readers wait on.
        /// </summary>
        private object _positionLock = new object();
        private long _writePosition;
        private long _readPosition;
        private readonly string _name;
        private readonly bool _emptyOnFlush = true;
        private bool _closed;

        public SimulationStream(string name, bool emptyOnFlush)
        {
            _name = name;
            _emptyOnFlush = emptyOnFlush;
        }

        public SimulationStream(): this("", true) {}

        public SimulationStream(bool emptyOnFlush) : this("", emptyOnFlush) { }

        public override void Close()
        {
            // Set before pulsing, so that woken readers see it and throw.
            _closed = true;
            lock (_positionLock)
            {
                Monitor.PulseAll(_positionLock);
            }
            base.Close();
        }

        public bool IsClosed
        {
            get
            {
                return _closed;
            }
        }

        public void Write(byte[] values)
        {
            Write(values, 0, values.Length);
        }

        public override void WriteByte(byte byteValue)
        {
            lock (_positionLock)
            {
                Position = _writePosition;
                base.WriteByte(byteValue);
                _writePosition = Position;
                // Wakes one reader blocked in WaitForData.
                Monitor.Pulse(_positionLock);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_positionLock)
            {
                Position = _writePosition;
                base.Write(buffer, offset, count);
                _writePosition = Position;
                Monitor.Pulse(_positionLock);
            }
        }

	    public override int ReadByte()
	    {
		    lock (_positionLock)
		    {
                WaitForData();
                // Set inside the lock because writers move the same Position.
                Position = _readPosition;
			    int data = base.ReadByte();
                _readPosition = Position;
			    return data;
		    }
	    }

	    public override int Read(byte[] buffer, int offset, int count)
	    {
		    lock (_positionLock)
		    {
                WaitForData();
                Position = _readPosition;
                int bytesRead = base.Read(buffer, offset, count);
                _readPosition = Position;
                return bytesRead;
		    }
	    }

        public void WaitUntilEmpty()
        {
            // Polls until readers have consumed everything written, since Length is bytes written
            // minus bytes read, sleeping 100 ms between checks.
            while (Length > 0)
            {
                Thread.Sleep(100);
            }
        }

	    private void WaitForData()
	    {
             if (_writePosition > _readPosition)
            {
                return;
            }
            // Waits for a single pulse unless already closed, as no pulse comes after Close; a
            // reader woken by another write still reads whatever is there, possibly zero bytes.
            if (!_closed)
            {
                Monitor.Wait(_positionLock);
            }
            if (_closed)
            {
                throw new IOException("Stream closed");
            }
        }

	    public override long Length
	    {
		    get 
            {
                lock (_positionLock)
                {
                    // Counts unread bytes, not the buffer size: 10 bytes written and 4 read give
                    // 6.
                    return _writePosition - _readPosition;
                }
            }
	    }

        public override void Flush()
        {
            lock (_positionLock)
            {
                if (_emptyOnFlush)
                {
                    // Rewinds both cursors and empties the buffer to reuse it; any unread data is
                    // discarded.
                    SetLength(0);
                    Position = 0;
                    _writePosition = 0;
                    _readPosition = 0;
                }
            }
        }
    }
}
