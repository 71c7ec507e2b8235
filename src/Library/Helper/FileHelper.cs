/*
 * Wraps common file-system operations so that most failures come back as a result instead of an
 * exception: deletion with retry, size and extension queries, lock and permission checks, reading,
 * writing, copying, moving and hashing. Several methods return an (ok, message) tuple built in a
 * catch block. The retrying methods loop with Task.Delay until the files are gone or a time budget
 * is used up, and the moving method chooses between a rename and a copy followed by a delete
 * depending on whether both paths share a root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace Library.Helper
{
    public static class FileHelper
    {
        public static (bool ok, string err) TryDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                    return (true, "");
                }
                // A missing file counts as success, with a note in the message.
                return (true, "_file not exists.");
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        public static async Task DeleteFileUntilDone(string file)
        {
            // 如果文件不存在，认为已经“成功”
            while (true)
            {
                // Returns only once the file no longer exists; while every delete fails it keeps
                // retrying once a second without limit.
                if (!File.Exists(file))
                    return;

                try
                {
                    File.Delete(file);
                    return;              // 成功删除，结束
                }
                catch
                {
                    // 只说删除失败，不反馈具体原因
                }

                // 等待一会儿再重试，避免死循环卡死 CPU
                await Task.Delay(1000);
            }
        }

        public static async Task DeleteFilesAsync(IEnumerable<string> files, int retryIntervalMs = 1000)
        {
            // The set drops duplicate paths, and a null sequence yields nothing to do.
            var remaining = new HashSet<string>(files ?? Array.Empty<string>());

            while (remaining.Count > 0)
            {
                // Iterates over a snapshot so paths can be removed from the set during the loop.
                foreach (var file in remaining.ToArray())
                {
                    if (!System.IO.File.Exists(file))
                    {
                        remaining.Remove(file);
                        continue;
                    }

                    try
                    {
                        System.IO.File.Delete(file);
                        remaining.Remove(file);
                    }
                    catch
                    {
                        // 忽略本次删除失败，下一轮再试
                    }
                }

                // Waits only when something is left, so a round that clears everything returns
                // immediately.
                if (remaining.Count > 0)
                    await Task.Delay(retryIntervalMs);
            }
        }

        /// <summary>
        /// 从指定文件路径中截取文件名并返回（6.2.5修改）
        /// </summary>
        /// <param name="fileName">指定文件路径</param>
        /// <returns></returns>
        public static string GetFileName(string fileName)
        {
            return System.IO.Path.GetFileName(fileName);
        }

        /// <summary>
        /// 从指定文件路径中截取文件扩展名并返回
        /// </summary>
        /// <param name="fileName">指定文件路径</param>
        /// <returns></returns>
        public static string GetFileExtensionName(string fileName)
        {
            // Takes the text from the last dot onward, dot included, in lower case: "Report.TXT"
            // gives ".txt"; a name with no dot gives the empty string.
            if (fileName.Contains("."))
            {
                int i = fileName.LastIndexOf(".");
                return fileName.Substring(i, fileName.Length - i).ToLower();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 取文件的大小，通过文件路径。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static long GetFileLength(string file)
        {
            // Any failure, a missing file included, reports length 0.
            try
            {
                FileInfo fi = new FileInfo(file);
                return fi.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 判断文件是否使用中
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件是否正在使用（被其他程序锁定）</returns>
        public static bool IsFileInUse(string fileName)
        {
            // Starts as true, so any failure to open, including a missing file or denied access,
            // reports the file as in use.
            var inUse = true;

            FileStream? stream = null;
            try
            {
                // FileShare.None with ReadWrite succeeds only when no other handle holds the file.
                stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                inUse = false;
            }
            catch
            {
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return inUse;
        }

        public enum FileStatus
        {
            Available,      // 文件可用
            Locked,         // 文件被其他进程锁定
            NoPermission,   // 权限不足
            NotFound        // 文件不存在
        }

        public static FileStatus CheckFileStatus(string fileName)
        {
            // The existence check comes first so a missing file is reported as NotFound rather
            // than falling into the IOException branch.
            if (!File.Exists(fileName))
                return FileStatus.NotFound;

            FileStream? fs = null;
            try
            {
                // 使用 FileShare.None 检测独占锁
                fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return FileStatus.Available;   // 文件可用且可独占
            }
            catch (IOException)
            {
                return FileStatus.Locked;
            }
            catch (UnauthorizedAccessException)
            {
                return FileStatus.NoPermission; // 权限不足
            }
            finally
            {
                fs?.Close();
            }
        }

        // 辅助方法：判断是否是共享冲突异常
        private static bool IsSharingViolation(IOException ex)
        {
            // The low 16 bits of the HResult hold the Win32 error: 32 is a sharing violation and
            // 33 a lock violation.
            int hr = ex.HResult & 0xFFFF;
            return (hr == 32 || hr == 33); // 0x20 和 0x21 的错误码
        }

        /// <summary>
        /// Timer回调函数中异步方式读取文件数据。
        /// </summary>
        /// <param name="fileName"></param>
        public static async Task<byte[]?> ReadAllBytes(string fileName)
        {
            try
            {
                using FileStream stream = new FileStream(
                    fileName,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete);

                // The share flags let other processes keep the file open for writing or deleting
                // while it is read. Any exception, or a file that ends before its length, yields
                // null instead of throwing, and after the await the code may resume on a
                // thread-pool thread. ReadAsync may return fewer bytes than asked, hence the loop.
                byte[] data = new byte[stream.Length];
                int total = 0;
                while (total < data.Length)
                {
                    int read = await stream.ReadAsync(data, total, data.Length - total).ConfigureAwait(false);
                    if (read == 0) return null;
                    total += read;
                }
                return data;
            }
            catch
            {
                return null;
            }
        }

        public static string GetFileSizeFriendlyName(double bytes)
        {
            var units = new string[] { "B", "KB", "MB", "GB", "TB" };
            int times = 0;
            // Divides by 1024 until the value drops below 1024 or reaches TB: 1536 gives "1.5 KB",
            // 1024 gives "1 KB", and 2048 TB stays "2048 TB". The format drops trailing zeros.
            while (bytes >= 1024 && times < units.Length - 1)
            {
                times++;
                bytes /= 1024;
            }

            return $"{bytes:0.##} {units[times]}";
        }

        /// <summary>
        /// 取文件输出大小的友好名称（自动使用B/KB/MB/GB/TB尺度）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileSizeFriendlyName(string fileName)
        {
            // An unreadable or missing file has length 0 here and so shows as "0 B".
            return GetFileSizeFriendlyName(GetFileLength(fileName));
        }

        /// <summary>
        /// 创建目录树。如果目录之前不存在，则创建之。
        /// </summary>
        /// <param name="filePath"></param>
        public static void CreateDirectoryTree(string filePath)
        {
            //创建目录
            var dir = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part (GetDirectoryName returns an empty string)
            // and needs none. CreateDirectory builds every missing level.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir); //创建目录
        }

        /// <summary>
        /// 创建文定并将其返回。此文件将用于 System.IO.FileAccess.Write 操作。如果指定的文件存在，它将被覆盖
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static FileStream CreateFileSafe(string file)
        {
            CreateDirectoryTree(file);
            // The directory is created first so File.Create does not fail on a missing folder; the
            // caller owns the returned stream and must dispose it.
            return File.Create(file);
        }

        /// <summary>
        /// 删除目录中所有匹配指定模式的文件
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="searchPattern"></param>
        public static void DeleteMatchedFileFromFolder(string folder, string searchPattern)
        {
            // Only the folder itself is searched, not subfolders; the first file that cannot be
            // deleted throws and stops the loop.
            foreach (var file in Directory.GetFiles(folder, searchPattern))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// 将内容写入指定文件中，如果文件目录不存在，则自动创建之
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="text"></param>
        public static void WriteAllTextSafe(string fileName, string text)
        {
            CreateDirectoryTree(fileName);

            // Overwrites any existing file.
            File.WriteAllText(fileName, text);
        }

        public static async Task<(bool ok, string err)> CopyFileAsync(string sourcePath, string destinationPath)
        {
            try
            {
                using (FileStream sourceStream = new FileStream(
                        sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read,
                        bufferSize: 4096, useAsync: true))
                {
                    // FileMode.Create truncates an existing destination; FileShare.None keeps
                    // others from opening it during the copy.
                    using (FileStream destinationStream = new FileStream(
                        destinationPath, FileMode.Create, FileAccess.Write, FileShare.None,
                        bufferSize: 4096, useAsync: true))
                    {
                        await sourceStream.CopyToAsync(destinationStream);
                    }
                }
                return (true, "");
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }


        public static async Task<byte[]> ReadAllBytesAsync(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 32768, useAsync: true))
            {
                // The length is read once at open time; if the file ends early the loop throws
                // instead of returning a short buffer, unlike ReadAllBytes, which returns null.
                int length = (int)fs.Length;
                byte[] buffer = new byte[length];
                int totalRead = 0;

                while (totalRead < length)
                {
                    int read = await fs.ReadAsync(buffer, totalRead, length - totalRead).ConfigureAwait(false);
                    if (read == 0) throw new IOException("Unexpected end of _file");
                    totalRead += read;
                }

                return buffer;
            }
        }

        public static async Task WriteAllBytesAsync(string path, byte[] bytes)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
            {
                // FileMode.Create truncates any existing file, so the result holds exactly these
                // bytes.
                await fs.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        // 异步替换
        public static async Task ReplaceAsync(
            string sourceFileName,
            string destinationFileName,
            string destinationBackupFileName)
        {
            // File.Replace needs destinationFileName to exist and moves the source over it. The
            // old destination is kept as destinationBackupFileName unless that is null.
            await Task.Run(() => File.Replace(sourceFileName, destinationFileName, destinationBackupFileName));
        }

        public static async Task<(bool ok, string? err)> MoveFileAsync(string sourcePath, string destinationPath)
        {
            try
            {
                // 1. 校验参数
                if (string.IsNullOrWhiteSpace(sourcePath))
                    return (false, "源路径不能为空");

                if (string.IsNullOrWhiteSpace(destinationPath))
                    return (false, "目标路径不能为空");

                // Full paths are needed so that GetPathRoot below compares real roots, not empty
                // roots from relative paths.
                sourcePath = Path.GetFullPath(sourcePath);
                destinationPath = Path.GetFullPath(destinationPath);

                if (!File.Exists(sourcePath))
                    return (false, $"源文件不存在: {sourcePath}");

                // 2. 确保目标目录存在
                var destDir = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir!);

                // 3. 如果目标文件已存在，File.Move 会抛异常，所以先删掉（覆盖式移动）
                if (File.Exists(destinationPath))
                    File.Delete(destinationPath);

                // 4. 判断是否在同一盘符（或网络共享）
                var srcRoot = Path.GetPathRoot(sourcePath);
                var dstRoot = Path.GetPathRoot(destinationPath);

                // Roots are compared case-insensitively, so "C:\" and "c:\" count as the same
                // volume, as do two paths under the same "\\server\share".
                bool sameVolume = string.Equals(srcRoot, dstRoot, StringComparison.OrdinalIgnoreCase);

                if (!sameVolume)
                {
                    // 跨盘：复制 + 删除
                    var (copied, copyErr) = await CopyFileAsync(sourcePath, destinationPath);
                    if (!copied)
                        return (false, copyErr);
                    // The source is removed only after a successful copy; a failed copy returns
                    // its error and keeps the source.
                    File.Delete(sourcePath);
                }
                else
                {
                    // 同盘：直接 Move
                    File.Move(sourcePath, destinationPath);
                }

                // Success returns a null message, whereas failures carry a message.
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }


        /// <summary>
        /// 检查文件是否是只读的。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsFileReadOnly(string file)
        {
            FileAttributes attributes = File.GetAttributes(file);
            // Throws if the file does not exist, since GetAttributes is not guarded.
            return (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        /// <summary>
        /// 移除文件中的的NTFS只读属性。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static (bool ok, string message) RemoveFileReadOnlyAttributes(string file)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(file);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // 直接使用&运算符移除特定属性（推荐做法）
                    attributes &= ~FileAttributes.ReadOnly;

                    // 设置新的属性
                    File.SetAttributes(file, attributes);
                }
                return (true, "");
            }
            catch (Exception ex)
            {
                return (false, "移除文件只读属性失败，调试信息：" + ex.Message);
            }

        }

        /// <summary>
        /// 异步方法，等待指字的文件可以被访问。
        /// 超时时间：单位秒。
        /// 返回是否成功。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static async Task<bool> WaitFileAvailable(string file, int waitSecond = 30)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            // Each attempt is made at once and a failure waits one second, so the default of 30
            // allows up to 30 attempts over about 30 seconds; a waitSecond of 0 or less returns
            // false without trying.
            var waitCount = 0;
            var interval = 1;
            while (waitCount < waitSecond)
            {
                try
                {
                    using FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    return true;
                }
                catch
                {
                    await Task.Delay(interval * 1000);
                    waitCount += interval;
                }
            }
            return false;
        }

        //计算指定文件的sha256值
        public static string ComputeSha256Hash(string filePath)
        {
            // 使用using语句确保资源正确释放
            using (var sha256 = SHA256.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    byte[] hashBytes = sha256.ComputeHash(stream);
                    // 将字节数组转换为小写的十六进制字符串
                    return BitConverter.ToString(hashBytes)
                                     .Replace("-", "")
                                     .ToLowerInvariant();
                }
            }
        }

        //计算步骤，异步计算指定文件的sha256值
        public static async Task<string> ComputeSha256HashAsync(string filePath)
        {
            // Hashes on a thread-pool thread so the caller's thread is not blocked while the file
            // is read.
            return await Task.Run(() =>
            {
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        byte[] hashBytes = sha256.ComputeHash(stream);
                        return BitConverter.ToString(hashBytes)
                                         .Replace("-", "")
                                         .ToLowerInvariant();
                    }
                }
            });
        }
    }
}
