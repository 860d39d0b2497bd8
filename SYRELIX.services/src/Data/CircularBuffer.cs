namespace SYRELIX.services.Data
{
    /// <summary>
    /// Fixed-size ring of objects passed from the measuring thread to the logging thread. Put
    /// refuses an item while the ring is full, Get returns null while it is empty.
    /// </summary>
    public class CircularBuffer
    {
        #region - Members -

        private const int DefaultCapacity = 65536;

        private readonly object[] _items;
        private readonly object _lock = new object();
        private int _head;
        private int _tail;
        private int _count;

        #endregion

        #region - Constructors -

        public CircularBuffer()
        {
            _items = new object[DefaultCapacity];
        }

        #endregion

        #region - Methods -

        /// <summary>
        /// Adds the item at the end; false when the ring is full.
        /// </summary>
        public bool Put(object item)
        {
            lock (_lock)
            {
                if (_count == _items.Length)
                    return false;

                _items[_tail] = item;
                _tail = (_tail + 1) % _items.Length;
                _count++;
                return true;
            }
        }

        /// <summary>
        /// True while at least one item waits.
        /// </summary>
        public bool CanGet()
        {
            lock (_lock)
            {
                return _count > 0;
            }
        }

        /// <summary>
        /// Takes the oldest item; null when the ring is empty.
        /// </summary>
        public object Get()
        {
            lock (_lock)
            {
                if (_count == 0)
                    return null;

                object item = _items[_head];
                _items[_head] = null;
                _head = (_head + 1) % _items.Length;
                _count--;
                return item;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                System.Array.Clear(_items, 0, _items.Length);
                _head = _tail = _count = 0;
            }
        }

        #endregion
    }
}
