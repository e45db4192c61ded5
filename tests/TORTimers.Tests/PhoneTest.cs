using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneStandIn;
using Xunit;

// The phone's focus, settings and scheduler are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORTimers.Tests
{
    /// <summary>
    /// Each test starts from an empty isolated store and drives the app through the phone shell.
    /// </summary>
    public abstract class PhoneTest
    {
        protected PhoneTest()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string file in store.GetFileNames())
                store.DeleteFile(file);
        }

        /// <summary>
        /// Launches the app, carries out the commands and returns all it printed.
        /// </summary>
        protected static string Run(params string[] commands)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                PhoneShell.Run(new StringReader(string.Join("\n", commands)));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static string[] Screens(string output) => output.Split("== ").Skip(1).ToArray();

        protected static string Add(string name, string className, string companion, string skill, string time, string server)
        {
            return string.Join("\n", "pivot 1", "type txtName " + name, "enter", "pick lpClass " + className, "pick lpCompanion " + companion,
                "pick lpSkill " + skill, "time tspTimer " + time, "type txtServer " + server, "enter", "tap btnSave");
        }

        protected static string ReadStore(string file)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(file))
                return "";
            using (var reader = new StreamReader(store.OpenFile(file, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
