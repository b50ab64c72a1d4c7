using System.Collections.Generic;
using BrirarelLib.BrirarelManagerFiles;

namespace BrirarelLib.Utils
{
    /// <summary>
    /// Bounded, thread safe queue between the threads that receive frames and the UI thread that
    /// shows them. When full, the oldest item is dropped; Dequeue gives default(T) when empty.
    /// </summary>
    public class FrameQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly int _capacity;

        public FrameQueue(int capacity)
        {
            _capacity = capacity;
        }

        public int Count
        {
            get { lock (_queue) return _queue.Count; }
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                while (_queue.Count >= _capacity)
                    _queue.Dequeue();
                _queue.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (_queue)
                return _queue.Count > 0 ? _queue.Dequeue() : default(T);
        }

        public void Clear()
        {
            lock (_queue) _queue.Clear();
        }
    }

    /// <summary>
    /// The video frame queue of one screen.
    /// </summary>
    public class VideoSoundQueue : FrameQueue<FrameInfo>
    {
        public VideoSoundQueue()
            : base(50)
        {
        }
    }
}
