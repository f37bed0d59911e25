/*
 * Checks that the surface maker joins a set of files into one output only after every entry in its
 * List has landed. The parts are written in List order, and each entry is matched even though its
 * number differs from nom_supprimer. The watcher is stopped in finally.
 */
using System.IO;
using System.Threading;
using FileListenerLib;
using FileListenerLib.Objects;
using Xunit;

namespace TalmeTo.Tests
{
    public class SurfaceFileMakerTests
    {
        [Fact]
        public void Set_IsJoinedInListsOrderOnceAllItsFilesLanded()
        {
            string listened = Wait.NewFolder();
            string destination = Wait.NewFolder();
            // Set up as Global.Readfile does: fields first, then the entries.
            SurfaceFileMakerClass sfm = new SurfaceFileMakerClass();
            sfm.Repertoire_depart = listened;
            sfm.repertoire_destination = destination;
            sfm.Nom_fichier = "surface";
            sfm.Nom_extension = "csv";
            sfm.nom_supprimer = "001";
            // Entries carry "001" while the landed files carry "042", so matching must not depend
            // on that number.
            sfm.List.Add(new SurfaceFileString("top_001.dat", "top_", "top_001", ".dat", "001"));
            sfm.List.Add(new SurfaceFileString("bottom_001.txt", "bottom_", "bottom_001", ".txt", "001"));
            string written = Path.Combine(destination, "surface.csv");
            try
            {
                Wait.Land(listened, "bottom_042.txt", "bottom\n");
                // After a second with only bottom_042.txt present, nothing may be written, because
                // top_042.dat is still missing.
                Thread.Sleep(1000);
                Assert.False(File.Exists(written));

                Wait.Land(listened, "top_042.dat", "top\n");
                // bottom landed first, yet "top\nbottom\n" shows that the output follows List
                // order and not landing order.
                Assert.True(Wait.Until(() => File.Exists(written) && File.ReadAllText(written) == "top\nbottom\n"));
            }
            finally
            {
                sfm.StopWatcher();
            }
        }
    }
}
