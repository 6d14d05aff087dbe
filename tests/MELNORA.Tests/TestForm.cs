using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELNORA.Tests
{
    /// <summary>
    /// The main window, shown, with its messages kept instead of shown in message boxes.
    /// </summary>
    public class TestForm : Form1, IDisposable
    {
        public List<string> Messages = new List<string>();

        /// <summary>
        /// The program finds Reasoner/HermiT.jar by adding to its base directory, which ends with
        /// a separator when the program runs but not in the tests' AppDomain on Mono.
        /// </summary>
        static TestForm()
        {
            if (!AppDomain.CurrentDomain.BaseDirectory.EndsWith("/"))
            {
                AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
                setup.ApplicationBase += "/";
            }
        }

        public TestForm()
        {
            Show();
        }

        protected override void ShowMessage(string text)
        {
            Messages.Add(text);
        }

        public new void Dispose()
        {
            Close();
            base.Dispose();
        }

        public static string TempFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        public static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }
}
