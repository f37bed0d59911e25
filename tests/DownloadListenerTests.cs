/*
 * Checks three pieces of the download side of the library: a watcher that writes configured text
 * when a file lands, a missing listened folder being reported through LoggerEvent, and the string
 * encryption round trip. Each watcher test sets its fields after NonAPIset and before
 * CreateWatcher, and stops the watcher when it is done.
 */
using System.Collections.Generic;
using System.IO;
using FileListenerLib;
using Xunit;

namespace TalmeTo.Tests
{
    public class DownloadListenerTests
    {
        [Fact]
        public void LandedFile_WritesTheTextIntoTheDestination()
        {
            string listened = Wait.NewFolder();
            string destination = Wait.NewFolder();
            DownloadListenerClass dlc = new DownloadListenerClass();
            dlc.NonAPIset();
            dlc.Repertoire_depart = listened;
            dlc.repertoire_destination = destination;
            // The destination name is nom_fichier plus nom_extension, so "order" and "txt" give
            // order.txt.
            dlc.nom_fichier = "order";
            dlc.nom_extension = "txt";
            dlc.text = "line 1\nline 2";
            dlc.CreateWatcher();
            try
            {
                // The landed file holds "pdf", yet order.txt is expected to hold dlc.text, so the
                // output comes from the configured text and not from the landed file.
                Wait.Land(listened, "download.pdf", "pdf");
                string written = Path.Combine(destination, "order.txt");
                Assert.True(Wait.Until(() => File.Exists(written) && File.ReadAllText(written) == "line 1\nline 2"));
            }
            finally
            {
                // Stopping in finally keeps the watcher on the temp folder from outliving a failed
                // assertion.
                dlc.StopWatcher();
            }
        }

        [Fact]
        public void MissingFolder_IsReportedThroughLoggerEvent()
        {
            DownloadListenerClass dlc = new DownloadListenerClass();
            dlc.NonAPIset();
            dlc.Repertoire_depart = Path.Combine(Path.GetTempPath(), "no such folder here");
            List<string> logs = new List<string>();
            dlc.LoggerEvent += (sender, e) => logs.Add(e.Log);

            dlc.CreateWatcher();
            dlc.StopWatcher();

            // No polling is done here, so the message must already be in logs once StopWatcher
            // returns.
            Assert.Contains(logs, log => log.StartsWith("Unable to listen to ") && log.Contains("no such folder here"));
        }

        [Fact]
        public void EncryptedKey_DecryptsBackAndDiffers()
        {
            string encrypted = Encrypt.EncryptString("my-api-key");

            // Both checks are needed: decrypting an unchanged string would also pass the round
            // trip alone.
            Assert.NotEqual("my-api-key", encrypted);
            Assert.Equal("my-api-key", Encrypt.DecryptString(encrypted));
        }
    }
}
