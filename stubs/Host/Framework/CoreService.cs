// Stand-in for the host client's JALLATIX.EIVS.CoreService library: exception, log, cancel hook, recursion and task helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.EIVS.CoreService.Exceptions
{
    public class IVSException : Exception
    {
        public IVSException(int resultCode, string key)
        {
            ResultCode = resultCode;
            Key = key;
        }

        public int ResultCode { get; private set; }

        public string Key { get; private set; }

        public override string Message
        {
            get { return string.Format(ResourcesService.FindLanguageResource(Key), ResultCode); }
        }
    }
}

namespace JALLATIX.EIVS.CoreService
{
    public static class LogService
    {
        private static readonly object Sync = new object();

        public static string LogFile { get; } = Path.Combine(Path.GetTempPath(), "JALLATIX.CU.DeviceShare.log");

        public static void Error(Exception ex)
        {
            Write("ERROR", ex.ToString());
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void InfoFormatted(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        private static void Write(string level, string message)
        {
            lock (Sync)
            {
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Utils
{
    public class CancelableHook
    {
        public bool IsCanceled { get; set; }
    }

    // True when a WPF Application runs; the WPF check sits in its own method so callers stay WPF-free.
    public static class WpfHost
    {
        public static bool IsRunning()
        {
            try
            {
                return UiCheck();
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        // Kept out of line (like every WPF-only member here) so that its callers compile without WPF.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool UiCheck()
        {
            return System.Windows.Application.Current != null;
        }
    }

    public static class SystemUtils
    {
        // Runs action on every item, descending into getChildren(item) where canDescend allows; returns the count visited.
        public static int RecursionAction<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> getChildren, Func<T, bool> canDescend, Action<T> action)
        {
            int count = 0;
            if (items == null)
            {
                return count;
            }
            foreach (T item in items.ToList())
            {
                action(item);
                count++;
                if (canDescend == null || canDescend(item))
                {
                    count += RecursionAction(getChildren(item), getChildren, canDescend, action);
                }
            }
            return count;
        }

        // All items and their descendants that match predicate (the whole tree is searched).
        public static List<T> GetChilrenRecursion<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> getChildren, Func<T, bool> predicate)
        {
            List<T> result = new List<T>();
            RecursionAction(items, getChildren, null, p =>
            {
                if (predicate == null || predicate(p))
                {
                    result.Add(p);
                }
            });
            return result;
        }
    }

    public static class Utils
    {
        private static readonly Random Rnd = new Random();

        public static string GetRandomNum(int count)
        {
            StringBuilder sb = new StringBuilder(count);
            lock (Rnd)
            {
                for (int i = 0; i < count; i++)
                {
                    sb.Append((char)('0' + Rnd.Next(10)));
                }
            }
            return sb.ToString();
        }
    }

    public static class TaskDispatcher
    {
        public static Task Start(Action action)
        {
            return Task.Run(action);
        }
    }
}

namespace JALLATIX.EIVS.Framework.Threading
{
    public static class ZTask
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
