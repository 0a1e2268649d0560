using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace PAN1760A_Unzipper.Tests
{
    public class StartTests
    {
        // App.Main sets the relative StartupUri "MainWindow.xaml", which WPF resolves to the page
        // "mainwindow.baml" in the program's .g.resources: without it the window cannot open.
        [Fact]
        public void StartupUriFindsTheCompiledWindow()
        {
            // This test's output is tests/bin/<Configuration>/net10.0/; the program's is
            // src/bin/<Configuration>/net48/.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = output.Parent.Name;
            string root = output.Parent.Parent.Parent.Parent.FullName;
            string program = Path.Combine(root, "src", "bin", configuration, "net48", "PAN1760A_Unzipper.exe");

            var assembly = Assembly.LoadFile(program);
            using var stream = assembly.GetManifestResourceStream("PAN1760A_Unzipper.g.resources");
            Assert.NotNull(stream);
            using var reader = new ResourceReader(stream);
            var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();

            Assert.Contains("mainwindow.baml", names);
        }
    }
}
