namespace Library.Types
{
    /// <summary>
    /// A byte ring: In appends, Out takes from the front, Av is the count waiting, and Reverse puts
    /// the last bytes taken back in front, as long as In has not written over them.
    /// </summary>
    public class Ring
    {
        private readonly byte[] buf;
        private int head;
        private int tail;
        private int av;

        public Ring(int size)
        {
            buf = new byte[size];
        }

        public int Av
        {
            get { lock (buf) return av; }
        }

        public void In(byte[] data)
        {
            lock (buf)
            {
                foreach (var b in data)
                {
                    buf[head] = b;
                    head = (head + 1) % buf.Length;
                }
                av += data.Length;
            }
        }

        public byte[] Out(int n)
        {
            lock (buf)
            {
                if (n > av) n = av;
                var data = new byte[n];
                for (int i = 0; i < n; i++)
                {
                    data[i] = buf[tail];
                    tail = (tail + 1) % buf.Length;
                }
                av -= n;
                return data;
            }
        }

        public void Reverse(int n)
        {
            lock (buf)
            {
                tail = (tail - n % buf.Length + buf.Length) % buf.Length;
                av += n;
            }
        }
    }
}
