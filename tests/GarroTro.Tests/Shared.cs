using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// Datamanager shares one static connection, and the device tests share UDP ports 18700 and 9000.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroTro.Tests
{
    internal static class Shared
    {
        private static bool prepared;

        /// <summary>
        /// Points LocalApplicationData at a new temporary folder before Datamanager is first used.
        /// </summary>
        public static void PrepareData()
        {
            if (!prepared)
            {
                string folder = Path.Combine(Path.GetTempPath(), "garrotro-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
                prepared = true;
            }
            LorlaRix.Datamanager.ConsoleInitialize();
        }

        /// <summary>
        /// A static method of one of the app's internal classes.
        /// </summary>
        public static object Call(string type, string method, params object[] args)
        {
            return typeof(LorlaRix.Datamanager).Assembly.GetType(type, true).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        public static bool Until(Func<bool> condition, int ms = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
