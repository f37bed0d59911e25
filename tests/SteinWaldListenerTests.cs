/*
 * Starts SteinWaldListener.exe under mono with a port name and an instrument number. It loads the
 * dch_32 driver from a stubs folder and feeds pedal presses from a temp file named in
 * DCH_32_PRESSES. The test then checks standard output for the echoed arguments and for the first
 * press formatted as that instrument's value.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TalmeTo.Tests
{
    public class SteinWaldListenerTests
    {
        /// <summary>
        /// Runs the helper under Mono on the stand-in driver stubs/dch_32, built by the README's
        /// command.
        /// </summary>
        [Fact]
        public void PedalPress_IsTypedAsTheInstrumentsMessage()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the build output until a directory holding "stubs" is found, so the
            // test does not depend on how deep the output folder sits.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            string presses = Path.GetTempFileName();
            // Only the first press, 42, is asserted below.
            File.WriteAllText(presses, "42\n7\n");

            ProcessStartInfo start = new ProcessStartInfo("mono")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SteinWaldListener.exe"));
            start.ArgumentList.Add("COM3");
            start.ArgumentList.Add("2");
            // LD_LIBRARY_PATH makes the native loader pick up the dch_32 library from the stubs
            // folder.
            start.Environment["LD_LIBRARY_PATH"] = Path.Combine(root, "stubs", "dch_32");
            start.Environment["DCH_32_PRESSES"] = presses;
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full stdout pipe from blocking the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));

                Assert.Contains("Main : COM3, 2", output);
                // numInstrument 2 comes from the second argument. Braces appear as "{{}" and "{}}"
                // because the message is written in SendKeys syntax.
                Assert.Contains("SteinWald data - isOk: 1 - value :Galberio{{}\"values\":[{{}\"numInstrument\":2,\"value\" : \"42\"{}}]{}}", output);
            }
        }
    }
}
