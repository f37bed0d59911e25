using System;
using System.IO;
using System.Threading;

namespace TalmeTo.Tests
{
    static class Wait
    {
        /// <summary>
        /// Polls until the condition holds, for ten seconds at the most.
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the file beside the folder and moves it in, so that it lands whole.
        /// </summary>
        public static void Land(string folder, string name, string text)
        {
            string temp = Path.GetTempFileName();
            File.WriteAllText(temp, text);
            File.Move(temp, Path.Combine(folder, name));
        }
    }
}
