// Stand-in for the title plug-in SDK's frame FIFO: a fixed set of frame buffers that an animator
// fills (free -> ready) and a player drains (ready -> free), with the wait handles players use.
using System;
using System.Collections.Generic;
using System.Threading;

namespace TitlePluginsInterfaces
{
    public class Fifo : IDisposable
    {
        private const uint s_bytesPerPixel = 4;

        private readonly object _lock = new object();
        private readonly Queue<KeyValuePair<int, byte[]>> _ready = new Queue<KeyValuePair<int, byte[]>>();
        private readonly Stack<byte[]> _free = new Stack<byte[]>();
        private readonly List<byte[]> _buffers = new List<byte[]>();
        private readonly int _readyToGoCount;
        private readonly ManualResetEvent _hasReadyEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _readyToGoEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _fullEvent = new ManualResetEvent(false);

        /// <summary>
        /// Frames are played in pairs, so a FIFO holds at least two buffers. Playback may begin
        /// once half of them (at least two) have been ready: ReadyToGoEvent then stays set.
        /// </summary>
        public Fifo(int size, uint width, uint height)
        {
            if (size < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            Size = size;
            Width = width;
            Height = height;
            _readyToGoCount = Math.Max(2, size / 2);
            for (int i = 0; i < size; i++)
            {
                _buffers.Add(new byte[width * height * s_bytesPerPixel]);
            }
            Reset();
        }

        public int Size { get; }

        public uint Width { get; }

        public uint Height { get; }

        /// <summary>
        /// Set while a pair of frames is ready, as players take frames in pairs.
        /// </summary>
        public WaitHandle HasReadyEvent => _hasReadyEvent;

        public WaitHandle ReadyToGoEvent => _readyToGoEvent;

        public WaitHandle FullEvent => _fullEvent;

        public int ReadyBufferCount
        {
            get { lock (_lock) return _ready.Count; }
        }

        /// <summary>
        /// Number of the frame last taken by a player; -1 before the first.
        /// </summary>
        public int LastReadyTakenFrame { get; private set; } = -1;

        /// <summary>
        /// Waits up to the timeout for a buffer to fill; null when none became free.
        /// </summary>
        public byte[] GetFreeBuffer(int millisecondsTimeout)
        {
            lock (_lock)
            {
                if (_free.Count == 0 && !Monitor.Wait(_lock, millisecondsTimeout) || _free.Count == 0)
                {
                    return null;
                }
                var buffer = _free.Pop();
                UpdateEvents();
                return buffer;
            }
        }

        public void AddReadyBuffer(byte[] buffer, int frameNumber)
        {
            lock (_lock)
            {
                _ready.Enqueue(new KeyValuePair<int, byte[]>(frameNumber, buffer));
                UpdateEvents();
            }
        }

        public byte[] GetReadyBuffer()
        {
            int frameNumber = 0;
            return GetReadyBuffer(ref frameNumber);
        }

        public byte[] GetReadyBuffer(ref int frameNumber)
        {
            lock (_lock)
            {
                if (_ready.Count == 0)
                {
                    return null;
                }
                var frame = _ready.Dequeue();
                frameNumber = frame.Key;
                LastReadyTakenFrame = frame.Key;
                UpdateEvents();
                return frame.Value;
            }
        }

        public void AddFreeBuffer(byte[] buffer)
        {
            lock (_lock)
            {
                _free.Push(buffer);
                UpdateEvents();
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Empties the FIFO for a new play, as a new one would be: every buffer free, the events cleared.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _ready.Clear();
                _free.Clear();
                _buffers.ForEach(_free.Push);
                LastReadyTakenFrame = -1;
                _readyToGoEvent.Reset();
                UpdateEvents();
                Monitor.PulseAll(_lock);
            }
        }

        private void UpdateEvents()
        {
            SetState(_hasReadyEvent, _ready.Count > 1);
            if (_ready.Count >= _readyToGoCount)
            {
                _readyToGoEvent.Set();
            }
            SetState(_fullEvent, _free.Count == 0);
        }

        private static void SetState(ManualResetEvent waitHandle, bool signalled)
        {
            if (signalled)
                waitHandle.Set();
            else
                waitHandle.Reset();
        }

        public void Dispose()
        {
            _hasReadyEvent.Dispose();
            _readyToGoEvent.Dispose();
            _fullEvent.Dispose();
        }
    }

    /// <summary>
    /// Hands out the FIFOs of one working session: Initialize fixes their size for the output frame
    /// rate, Deinitialize releases every FIFO handed out.
    /// </summary>
    public class FifoPool
    {
        private readonly List<Fifo> _fifos = new List<Fifo>();

        public bool IsInitialized { get; private set; }

        public int FifoSize { get; private set; }

        public void Initialize(int fifoSize, double frameRate)
        {
            if (fifoSize < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(fifoSize));
            }

            lock (_fifos)
            {
                FifoSize = fifoSize;
                IsInitialized = true;
            }
        }

        public Fifo GetFifo(uint width, uint height)
        {
            lock (_fifos)
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException("FIFO pool has not been initialized");
                }
                var fifo = new Fifo(FifoSize, width, height);
                _fifos.Add(fifo);
                return fifo;
            }
        }

        public void Deinitialize()
        {
            lock (_fifos)
            {
                _fifos.ForEach(f => f.Dispose());
                _fifos.Clear();
                IsInitialized = false;
            }
        }
    }
}
