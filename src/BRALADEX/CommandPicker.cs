using System;
using System.Collections.Generic;

namespace BRALADEX
{
    /// <summary>
    /// Cuts whole frames out of the received byte stream and hands each on. Bytes before a frame
    /// head, and a head whose frame does not end in the tail byte, are dropped. While recording it
    /// also keeps every raw byte received.
    /// </summary>
    public class CommandPicker
    {
        private readonly Action<byte[]> onCommand;
        private readonly List<byte> buffer = new List<byte>();
        private List<byte> record;

        public CommandPicker(Action<byte[]> onCommand)
        {
            this.onCommand = onCommand;
        }

        public void RecordRestart()
        {
            lock (buffer) record = new List<byte>();
        }

        public List<byte> RecordStop()
        {
            lock (buffer)
            {
                var res = record ?? new List<byte>();
                record = null;
                return res;
            }
        }

        public void ProcessNewData(byte[] data)
        {
            var frames = new List<byte[]>();
            lock (buffer)
            {
                record?.AddRange(data);
                buffer.AddRange(data);
                while (true)
                {
                    int head = FindHead();
                    buffer.RemoveRange(0, head < 0 ? Math.Max(buffer.Count - 1, 0) : head);
                    if (head < 0 || buffer.Count < 3)
                        break;
                    int len = buffer[2];
                    if (len < 6)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    if (buffer.Count < len)
                        break;
                    if (buffer[len - 1] != Commands.TAIL)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    frames.Add(buffer.GetRange(0, len).ToArray());
                    buffer.RemoveRange(0, len);
                }
            }
            foreach (var frame in frames)
                onCommand(frame);
        }

        /// <summary>
        /// Index of the first 0xFF 0xAA, or -1; a last lone 0xFF is kept as a possible head.
        /// </summary>
        private int FindHead()
        {
            for (int i = 0; i + 1 < buffer.Count; i++)
                if (buffer[i] == Commands.HEAD_1 && buffer[i + 1] == Commands.HEAD_2)
                    return i;
            return -1;
        }
    }
}
