/*
 * Splits outgoing byte arrays into 40-byte packets and sends them through the Tx delegate, so
 * large commands or image data go out in pieces rather than in one write. With speed limiting off,
 * SendData hands data straight to Tx. With it on, SendData queues the data and wakes a background
 * task. That task drains both queues, taking commands ahead of image data, and pauses between
 * packets. CancelImageData asks that task to drop the queued image data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library.Helper;


namespace BRALADEX
{
    /// <summary>
    /// 避免指令過大,一次塞不進USB導致錯誤 透過queue方式讓指令不用一次送出
    /// </summary>
    public class CommandSender
    {
        public bool Sending = false;
        /// <summary>
        /// Only packets sent by the background task are added here; data passed straight to Tx when
        /// speed limiting is off is not counted.
        /// </summary>
        public long SendBytesCount = 0;
        Action<byte[]> Tx = null;

        Queue<byte[]> qImage = new Queue<byte[]>();
        Queue<byte[]> qCommand = new Queue<byte[]>();
        // Callers enqueue while the background task dequeues, so both take this lock.
        readonly object queueLock = new object();
        System.Threading.AutoResetEvent AE = new System.Threading.AutoResetEvent(false);
        private bool requestCancel = false;
        private bool speedLimit = false; // 支援速度要限制
        private log4net.ILog log = Library.Helper.LogHelper.GetLogger("CommandSender");

        /// <summary>
        /// 設定是否支援速度限制,便不需要頻繁呼叫 usb.took 函數 而影響接收速度
        /// </summary>
        /// <param name="newStatus"></param>
        public void SetSpeedLimitEnable(bool newStatus)
        {
            this.speedLimit = newStatus;
        }
        public CommandSender(Action<byte[]> Tx)
        {
            this.Tx = Tx;
            new System.Threading.Tasks.Task(new Action(() =>
            {
                var remains = new byte[] { };
                while (true)
                {
                    // The task blocks here until SendData or CancelImageData sets the event;
                    // several Sets before it wakes merge into one wake-up, which is enough because
                    // the loop below drains everything.
                    AE.WaitOne();
                    while (qImage.Count > 0 || qCommand.Count > 0 || remains.Length > 0)
                    {
                        if (requestCancel)
                        {
                            requestCancel = false;
                            // Only queued image data is dropped; queued commands and any
                            // carried-over remains are still sent.
                            lock (queueLock) { qImage.Clear(); }
                            continue;
                        }
                        // Each packet is filled to 40 bytes unless the queues run dry first, in
                        // which case a shorter packet is sent.
                        int completeLength = 40;
                        var data = new List<byte>(completeLength);

                        byte[] req = null;
                        bool queueEmpty = false;
                        while (true)
                        {
                            if (remains.Length > 0)
                            {
                                req = remains;
                                remains = new byte[] { };
                            }
                            else if (qCommand.Count == 0 && qImage.Count == 0) { queueEmpty = true; break; }
                            else
                            {
                                // Commands are always taken before image data, so a command can
                                // slip in between two chunks of an image.
                                lock (queueLock) { req = qCommand.Count > 0 ? qCommand.Dequeue() : qImage.Dequeue(); }
                                if (req == null) { continue; }
                            }
                            // Example: with 30 bytes already packed and a 25-byte request, 10 < 25
                            // breaks out; the code below adds the first 10 bytes and keeps the
                            // other 15 as remains for the next packet.
                            if (completeLength - data.Count < req.Length) { break; }
                            data.AddRange(req);
                        }

                        if (!queueEmpty)
                        {
                            int remainsLength = completeLength - data.Count();
                            data.AddRange(req.Take(remainsLength).ToArray());
                            remains = req.Skip(remainsLength).ToArray();
                        }
                        SendBytesCount += data.Count;

                        Tx(data.ToArray());
                        data.Clear();

                        //避免送出速度太快 導致沒送完
                        System.Threading.Thread.Sleep(8);
                    }
                    // The flag is cleared only after both queues and the remains are empty.
                    Sending = false;
                }

            })).Start();
        }

        public enum Type
        {
            Command,
            ImageData
        }

        public void SendData(byte[] data, Type type = Type.Command)
        {
            if (data == null) { return; }
            // Without speed limiting, the data goes out in one Tx call on the caller's thread,
            // with no splitting or queueing.
            if (!speedLimit) { Tx(data); return; } // 若支援速度限制的寫法,則此步驟略過
            lock (queueLock)
            {
                if (type == Type.Command) { qCommand.Enqueue(data); }
                if (type == Type.ImageData) { qImage.Enqueue(data); }
            }
            // Set before the wake-up, so the worker's clearing after it drains always comes later.
            Sending = true;
            AE.Set();
        }

        /// <summary>
        /// 取消目前正在傳送的影像
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task CancelImageData()
        {
            // The method returns at once when no image data is queued.
            if (qImage.Count == 0) { return; } //沒有image在傳送 不用取消
            requestCancel = true;
            AE.Set();

            //等待背景處理Queue被清空
            await AsyncHelper.WaitToTrue(() => qImage.Count == 0, 5000, 100);
        }
    }
}
