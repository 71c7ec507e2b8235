/*
 * Checks CommandSender's queueing by giving it a send delegate that records each chunk and then
 * blocks until the test sets release. Because of that, the worker stays stuck in its first
 * transmit while the test queues more data, and the test can tell exactly what is sent after
 * release. A separate class checks CheckHelper's CRC32 in one call and in pieces.
 */
using BRALADEX;
using Library.Helper;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace BRALADEX.Tests
{
    public class CommandSenderTests
    {
        private readonly BlockingCollection<byte[]> sent = new BlockingCollection<byte[]>();
        private readonly ManualResetEventSlim release = new ManualResetEventSlim(false);
        private readonly CommandSender sender;

        public CommandSenderTests()
        {
            // Every chunk waits on the same release event, so once the test sets it, all later
            // chunks pass straight through.
            sender = new CommandSender(data => { sent.Add(data); release.Wait(); });
            sender.SetSpeedLimitEnable(true);
        }

        private static byte[] Bytes(byte value, int n) => Enumerable.Repeat(value, n).ToArray();

        private byte[] Next()
        {
            Assert.True(sent.TryTake(out var data, 3000));
            return data;
        }

        [Fact]
        public void QueuedCommandsGoBeforeImageDataInFortyByteChunksWithCarryOver()
        {
            sender.SendData(Bytes(1, 40), CommandSender.Type.ImageData);
            Assert.Equal(Bytes(1, 40), Next());            // the worker now waits in Tx
            sender.SendData(Bytes(2, 25), CommandSender.Type.ImageData);
            sender.SendData(Bytes(3, 30), CommandSender.Type.Command);
            release.Set();

            // The 30-byte command goes out first and fills the 40-byte chunk with 10 bytes of the
            // waiting image, which leaves 15 image bytes for the next chunk.
            Assert.Equal(Bytes(3, 30).Concat(Bytes(2, 10)), Next());
            Assert.Equal(Bytes(2, 15), Next());
            // Sending must return to false once both queues are empty.
            Assert.True(SpinWait.SpinUntil(() => !sender.Sending, 3000));
        }

        [Fact]
        public void DataQueuedFromSeveralThreadsIsAllKept()
        {
            sender.SendData(Bytes(1, 40), CommandSender.Type.ImageData);
            Assert.Equal(Bytes(1, 40), Next());            // the worker now waits in Tx
            // 8 threads each queue 20000 one-byte items; the even threads 0, 2, 4 and 6 queue
            // commands, so each queue should end with 4 × 20000 = 80000 entries if no add is lost.
            System.Threading.Tasks.Parallel.For(0, 8, t =>
            {
                for (int i = 0; i < 20000; i++)
                    sender.SendData(Bytes(2, 1), t % 2 == 0 ? CommandSender.Type.Command : CommandSender.Type.ImageData);
            });
            // Reads the private queues by reflection, so this test breaks if the fields qCommand
            // or qImage are renamed or change type.
            int Queued(string name) => ((System.Collections.Generic.Queue<byte[]>)typeof(CommandSender)
                .GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sender)).Count;
            Assert.Equal((80000, 80000), (Queued("qCommand"), Queued("qImage")));
            Assert.True(sender.Sending);
        }

        [Fact]
        public async System.Threading.Tasks.Task CancelDropsQueuedImageDataButSendsCommands()
        {
            sender.SendData(Bytes(1, 40), CommandSender.Type.ImageData);
            Assert.Equal(Bytes(1, 40), Next());
            sender.SendData(Bytes(2, 10), CommandSender.Type.ImageData);
            sender.SendData(Bytes(3, 10), CommandSender.Type.Command);
            // The cancel is requested while the worker is still blocked, so the 10 image bytes are
            // still queued when it happens.
            var cancel = sender.CancelImageData();
            release.Set();

            await cancel;
            Assert.Equal(Bytes(3, 10), Next());
            // No chunk within 300 ms shows that the dropped image bytes never follow the command.
            Assert.False(sent.TryTake(out _, 300));
        }
    }

    public class CheckHelperTests
    {
        [Fact]
        public void Crc32IsMsbFirstWithoutFinalXor()
        {
            var data = System.Text.Encoding.ASCII.GetBytes("123456789");
            // 0x0376E6E7 is the check value of CRC-32/MPEG-2, which has the same register rules as
            // the test name.
            Assert.Equal(0x0376E6E7, CheckHelper.CRC32(data));
            CheckHelper.CRC32ContinueReset();
            CheckHelper.CRC32Continue(data, 0, 4);
            // After the reset, feeding 4 bytes and then the other 5 must give the same CRC as one
            // call, so the state has to carry over between CRC32Continue calls.
            Assert.Equal(0x0376E6E7, CheckHelper.CRC32Continue(data, 4, 5));
        }
    }
}
