using System.IO;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>The download window ("downloads"): files opened, saved with progress, cancelled, and closing while saving.</summary>
    public class DownloadTests : ServedComponentTests
    {
        public DownloadTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void DownloadWindowOpensSavesAndCancelsItsFilesAndAsksBeforeClosingWhileSaving()
        {
            string folder = Directory.CreateTempSubdirectory("belsatec-downloads").FullName;
            using (HostSession host = Fixture.Start("downloads"))
            {
                host.WaitFor("Button #export");
                // The server's files show the window, one row each.
                Expect(host, "click export", "DownloadWindow #downloads Title=\"Download Window\"");
                Page(host, "Text=\"readme.txt\"(.|\n)*Text=\"dot.gif\"(.|\n)*Text=\"big.bin\"");
                // Open navigates to the file; Save streams it to the file chosen in the save dialog.
                Expect(host, "click Open@1", "navigate: files/readme.txt _blank");
                host.Send("choose " + Path.Combine(folder, "dot.gif"));
                host.Send("click Save@2");
                Page(host, "Text=\"dot.gif\"(\n.*\\[collapsed\\])*\n +TextBlock Text=\"Done\"\n");
                Assert.Equal(35, new FileInfo(Path.Combine(folder, "dot.gif")).Length);
                // The slow file shows its progress; Cancel brings its Save back.
                host.Send("choose " + Path.Combine(folder, "big.bin"));
                host.Send("click Save@3");
                Page(host, "ProgressBar Value=\"[1-9][0-9]?\"\n +Button Content=\"Cancel\"\n");
                host.Send("click Cancel");
                Page(host, "Text=\"big.bin\"\n +Button Content=\"Open\"\n +Button Content=\"Save\"\n");
                // A file that cannot be written (a full disk) ends with the error and brings its Save back.
                host.Send("choose /dev/full");
                Expect(host, "click Save@3", "messagebox: Download Window: Following error occured while retrieving the 'big.bin' file");
                Page(host, "Text=\"big.bin\"\n +Button Content=\"Open\"\n +Button Content=\"Save\"\n");
                // Closing while it saves asks first: Cancel keeps the window, OK stops the download and closes.
                host.Send("choose " + Path.Combine(folder, "big2.bin"));
                host.Send("click Save@3");
                for (int i = 0; i < 200 && !File.Exists(Path.Combine(folder, "big2.bin")); i++)
                    System.Threading.Thread.Sleep(50);
                host.Send("answer Cancel");
                Expect(host, "click Close", "messagebox: Download Window: Some files are still downloading.");
                Assert.Contains("DownloadWindow #downloads", host.LastPage);
                host.Send("answer OK");
                host.Send("click Close");
                Page(host, "^(?!(.|\n)*DownloadWindow)");
                Assert.True(new FileInfo(Path.Combine(folder, "big2.bin")).Length < 10 << 20);
                // Files taken off, then others added, show the window again; told to close once
                // they are done, it closes when all are opened.
                host.Send("click clear");
                Expect(host, "click export", "DownloadWindow #downloads");
                foreach (string n in new[] { "1", "2", "3" })
                    host.Send("click Open@" + n);
                Page(host, "^(?!(.|\n)*DownloadWindow)");
            }
        }
    }
}
