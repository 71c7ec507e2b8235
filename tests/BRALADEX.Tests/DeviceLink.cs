using BRALADEX.Stubs;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

// G.Conn is one link for the whole program, so tests that set it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRALADEX.Tests
{
    /// <summary>
    /// A ConnUart on one end of a socat pty pair and the device stand-in on the other, set as
    /// G.Conn as Program does.
    /// </summary>
    internal sealed class DeviceLink : IDisposable
    {
        public readonly DeviceStub Stub;
        public readonly ConnUart Conn = new ConnUart();
        private readonly PtyPair pair = new PtyPair();
        public string Port => pair.A;

        public DeviceLink()
        {
            Stub = new DeviceStub(pair.B);
            Stub.Start();
            Conn.Configure(pair.A);
            Assert.True(Conn.Connect(3).Result.Item1);
            G.Conn = Conn;
        }

        public void Dispose()
        {
            Conn.BreakConnection();
            pair.Dispose();
        }
    }

    /// <summary>
    /// A socat pseudo-terminal pair with links A and B; A is held open so that socat stays up
    /// while a port on it is closed and opened again.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        public readonly string A;
        public readonly string B;
        private readonly Process socat;
        private readonly FileStream holder;

        public PtyPair()
        {
            var dir = Path.Combine(Path.GetTempPath(), "braladex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            A = Path.Combine(dir, "a");
            B = Path.Combine(dir, "b");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}") { UseShellExecute = false });
            Assert.True(SpinWait.SpinUntil(() => File.Exists(A) && File.Exists(B), 5000));
            holder = new FileStream(A, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        }

        public void Dispose()
        {
            socat.Kill();
            holder.Dispose();
        }
    }

    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts every await to the thread that made the
    /// first control, so the tests that drive forms all run on this one thread. Each starts without
    /// that context, as on a test thread of its own, so DeviceLink's blocking connect can finish.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread() => new Thread(() =>
        {
            foreach (var action in work.GetConsumingEnumerable())
            {
                SynchronizationContext.SetSynchronizationContext(null);
                action();
            }
        }) { IsBackground = true }.Start();

        public static void Run(Action test)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { test(); } catch (Exception ex) { error = ex; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
