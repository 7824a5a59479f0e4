namespace DMSComms.NTCIP
{
    /// <summary>
    /// Hands out SNMP request ids in turn from a range, starting again at its low end after the
    /// high end.
    /// </summary>
    public class RequestIdGenerator
    {
        private readonly object _Lock = new object();
        private readonly int _min;
        private readonly int _max;
        private int _next;

        public RequestIdGenerator(int min, int max)
        {
            _min = min;
            _max = max;
            _next = min;
        }

        public int NextId()
        {
            lock (_Lock)
            {
                var id = _next;
                _next = id >= _max ? _min : id + 1;
                return id;
            }
        }
    }
}
