using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Lorlerix.Tests.FirmwareMgr
{
    // Runs FirmwareMgr.exe as the unit does, against the receivers' boot loader stand-ins
    // (stubs/lband/lband.py, stubs/gnss-card/bootloader.py): the form compares the card versions with the
    // manifest, drives UpgradeFileTransmitter per card, logs to /data/Logs/Firmware/FMupdate.log, shows its message
    // box and resets (stubs/bin/libcoredll.so records it). The fixed device paths are shared with the launcher
    // tests, so each test puts back what it changed. Needs Xvfb, xdotool and stubs/activate_window.py (Xvfb has no
    // window manager to activate the form).
    [Collection("Registry")]
    public class FirmwareMgrTests : IDisposable
    {
        const string Config = "/Application/Lorlerix/config/FirmwareDetails.XML";
        const string CommissionDate = "/Application/Lorlerix/config/Commission.date";
        const string Firmware = "/Application/Lorlerix/Firmware/";
        const string UpdateLog = "/data/Logs/Firmware/FMupdate.log";
        const string Cards = "<OEM-CARDS>\n" +
            "  <OEM-CARD CardType=\"LBAND\" CardName=\"LBAND-CARD\" FirmwareVersion=\"1.0.0\" DecoderVersion=\"2.0\"/>\n" +
            "  <OEM-CARD CardType=\"GNSS\" CardName=\"GNSSCARD-X\" FirmwareVersion=\"7.01\"/>\n</OEM-CARDS>\n";

        readonly string dir = Path.Combine(Path.GetTempPath(), "fwmgr-" + Guid.NewGuid().ToString("N"));
        readonly List<Action> undo = new List<Action>();
        readonly List<Process> started = new List<Process>();
        readonly List<Devices.StandIn> cards = new List<Devices.StandIn>();

        public FirmwareMgrTests()
        {
            Directory.CreateDirectory(dir);
            Put(Config, Cards);
            Put(CommissionDate, "2026-01-01");
            Put(UpdateLog, null);
            foreach (string file in new[] { "Manifest.xml", "lband_fw.srec", "gnss_fw.bin" }) Put(Firmware + file, null);
        }

        [Fact]
        public void UpgradesTheLBandCardAndResets()
        {
            int port = Card("lband/lband.py");
            Put(Firmware + "lband_fw.srec", Example("lband_fw.srec"));
            Put(Firmware + "Manifest.xml", Manifest(LBand(port, "1.1.0")));

            string log = Run();
            Assert.Contains("Performing post update action 1 of 1", log);
            Assert.Contains("Firmware update of LBAND card was successful", log);
            Assert.False(File.Exists(CommissionDate));
            Assert.Contains("SetSystemPowerState (null) 8388608 0", File.ReadAllText(Path.Combine(dir, "coredll.log")));
            // the card took the image: it now reports the manifest's version
            Assert.Contains("<firmware version=\"1.1.0\">", MmiScreens.MmiUnit.Ask(port, "lif,Identification", "SER1>"));
        }

        [Fact]
        public void UpgradesTheGnssCardThroughItsDataPort()
        {
            // the image goes to port 9012, fixed in UpgradeFileTransmitter
            int port = Card("gnss-card/bootloader.py", "--data-port 9012");
            Put(Firmware + "gnss_fw.bin", Example("gnss_fw.bin"));
            Put(Firmware + "Manifest.xml", Manifest(Gnss(port)));

            string log = Run();
            Assert.Contains("Firmware update of GNSS card was successful", log);
            Assert.DoesNotContain("LBAND", log);
            Assert.False(File.Exists(CommissionDate));
        }

        [Fact]
        public void FailsTheGnssUpgradeWhenItsImageIsGoneByTheUpload()
        {
            int port = Card("gnss-card/bootloader.py", "--data-port 9012");
            Put(Firmware + "gnss_fw.bin", Example("gnss_fw.bin"));
            Put(Firmware + "Manifest.xml", Manifest(Gnss(port)));
            // the image is removed while the card is being prepared, before the upload opens it
            Listen(port, new StringBuilder(), heard => { if (heard.Contains("NOT_STARTED")) File.Delete(Firmware + "gnss_fw.bin"); });

            string log = Run();
            Assert.Equal(2, Count(log, "Firmware update of GNSS card failed"));
            Assert.Contains("Source file does not exist", log);
        }

        [Fact]
        public void UpgradesAGnssCardThatAnEarlierUpgradeLeftWaitingForItsImage()
        {
            int port = Card("gnss-card/bootloader.py", "--data-port 9012");
            Put(Firmware + "gnss_fw.bin", Example("gnss_fw.bin"));
            Put(Firmware + "Manifest.xml", Manifest(Gnss(port)));
            // an earlier upgrade set the card up for its image and broke off before sending it
            var said = new StringBuilder();
            TcpClient card = Listen(port, said);
            Tell(card, "LOG COM3 SOFTLOADSTATUSA ONCHANGED\r\nSOFTLOADRESET\r\nSOFTLOADSREC \"S0~T~APP\"\r\n");
            var watch = Stopwatch.StartNew();
            while (!Text(said).Contains("READY_FOR_DATA") && watch.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            Assert.Contains("READY_FOR_DATA", Text(said));

            string log = Run();
            Assert.Contains("Firmware update of GNSS card was successful", log);
            Assert.DoesNotContain("failed", log);
        }

        [Fact]
        public void LeavesTheGnssCardAloneAfterItsDataPortDropsTheUpload()
        {
            int port = Card("gnss-card/bootloader.py", "--data-port " + ApiTests.Link.FreePort());
            // port 9012 takes the image connection and drops it, so the upload's writes fail
            var data = new TcpListener(IPAddress.Loopback, 9012);
            data.Start();
            undo.Add(data.Stop);
            new Thread(() => { try { while (true) data.AcceptTcpClient().Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
            Put(Firmware + "gnss_fw.bin", new string('x', 20000));
            Put(Firmware + "Manifest.xml", Manifest(Gnss(port)));
            var said = new StringBuilder();
            TcpClient card = Listen(port, said);

            string log = Run();
            Assert.Equal(2, Count(log, "Firmware update of GNSS card failed"));
            // the failed upgrades are over: a reboot of the card draws no more commands from them
            lock (said) said.Length = 0;
            Tell(card, "RESET\r\n");
            Thread.Sleep(3000);
            Assert.True(Count(Text(said), "[COM3]") >= 2, "the card did not reboot");
            Assert.DoesNotContain("GPSCARD", Text(said));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RetriesACardThatRejectsTheFileOnceThenReportsItFailed(bool imageCrc)
        {
            int port = Card("lband/lband.py");
            // one S-record with a wrong checksum: the boot loader aborts the download; or the image's first data byte
            // changed (4C to 4D) with its record's checksum still right: the download is taken and the image's data
            // CRC fails when it is committed
            string[] lines = File.ReadAllLines(Path.Combine(Example(), "lband_fw.srec"));
            if (imageCrc) lines[5] = "S315200000404D425231206669726D7761726520312E7C";
            else lines[2] = lines[2].Substring(0, lines[2].Length - 2) + "00";
            Put(Firmware + "lband_fw.srec", string.Join("\n", lines) + "\n");
            Put(Firmware + "Manifest.xml", Manifest(LBand(port, "1.1.0")));

            string log = Run();
            Assert.Equal(2, Count(log, "Starting firmware update of LBAND card"));
            Assert.Equal(2, Count(log, "Firmware update of LBAND card failed"));
            Assert.DoesNotContain("successful", log);
            Assert.True(File.Exists(CommissionDate));
        }

        [Fact]
        public void LeavesCardsAloneWhenTheManifestHasNothingNewer()
        {
            Put(Firmware + "Manifest.xml", Manifest(LBand(1, "1.0.0")));

            string log = Run();
            Assert.Contains("LBAND card firmware version is OK", log);
            Assert.DoesNotContain("Starting firmware update", log);
            Assert.True(File.Exists(CommissionDate));
            Assert.Contains("SetSystemPowerState", File.ReadAllText(Path.Combine(dir, "coredll.log")));
        }

        [Fact]
        public void EndsTheRunWhenTheManifestNamesACardItCannotUpgrade()
        {
            Put(Config, "<OEM-CARDS><OEM-CARD CardType=\"MF\" CardName=\"SBX-4\" FirmwareVersion=\"1.2\"/></OEM-CARDS>");
            Put(Firmware + "lband_fw.srec", Example("lband_fw.srec"));
            Put(Firmware + "Manifest.xml", Manifest("  <OEM-CARD CardType=\"MF\" CardName=\"SBX-4\" FirmwareVersion=\"1.3\" PortNumber=\"1\">\n" +
                "    <SourceFile>lband_fw.srec</SourceFile>\n  </OEM-CARD>\n"));

            string log = Run();
            Assert.Contains("Invalid card type: MF", log);
            Assert.Equal(2, Count(log, "Firmware update of MF card failed"));
        }

        [Fact]
        public void GoesOnWhenTheManifestPortNumberIsNotANumber()
        {
            Put(Firmware + "lband_fw.srec", Example("lband_fw.srec"));
            Put(Firmware + "Manifest.xml", Manifest(LBand(1, "1.1.0").Replace("PortNumber=\"1\"", "PortNumber=\"COM9\"")));

            string log = Run();
            Assert.Contains("An error occurred", log);
            Assert.Contains("SetSystemPowerState", File.ReadAllText(Path.Combine(dir, "coredll.log")));
        }

        static string LBand(int port, string version)
        {
            return "  <OEM-CARD CardType=\"LBAND\" CardName=\"LBAND-CARD\" FirmwareVersion=\"" + version +
                "\" DecoderVersion=\"2.0\" PortNumber=\"" + port + "\">\n    <SourceFile>lband_fw.srec</SourceFile>\n" +
                "    <PostInstallCommand>exeCopyConfigFile,Current,Boot</PostInstallCommand>\n  </OEM-CARD>\n";
        }

        static string Gnss(int port)
        {
            return "  <OEM-CARD CardType=\"GNSS\" CardName=\"GNSSCARD\" FirmwareVersion=\"7.02\" PortNumber=\"" + port + "\">\n" +
                "    <SourceFile>gnss_fw.bin</SourceFile>\n  </OEM-CARD>\n";
        }

        static string Manifest(string cards) { return "<OEM-CARDS>\n" + cards + "</OEM-CARDS>\n"; }

        static int Count(string text, string part) { return text.Split(new[] { part }, StringSplitOptions.None).Length - 1; }

        // Starts FirmwareMgr.exe, activates its form, waits for the log it saves when done, then answers its message
        // box and waits for the reset. Returns what this run logged.
        string Run()
        {
            string coredll = Path.Combine(dir, "coredll.log");
            var info = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Lorlerix.FirmwareMgr.FirmwareMgr).Assembly.CodeBase).LocalPath + "\"")
            {
                UseShellExecute = false, CreateNoWindow = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["COREDLL_LOG"] = coredll;
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Stubs(), "bin");
            Start(info);
            Window("Lorlerix Firmware Manager");

            var watch = Stopwatch.StartNew();
            while (!File.Exists(UpdateLog) && watch.ElapsedMilliseconds < 30000) Thread.Sleep(100);
            Assert.True(File.Exists(UpdateLog), "the run did not finish");
            string box = Window("Firmware Update");
            Thread.Sleep(300);
            Process.Start("xdotool", "key --window " + box + " Return").WaitForExit(5000);
            while (!File.Exists(coredll) && watch.ElapsedMilliseconds < 35000) Thread.Sleep(100);
            return File.ReadAllText(UpdateLog);
        }

        // Waits for the window of this title and makes it the active one; returns its id.
        string Window(string title)
        {
            var info = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs(), "activate_window.py") + "\" \"" + title + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true
            };
            Process p = Start(info);
            string id = p.StandardOutput.ReadLine();
            Assert.True(p.WaitForExit(20000), "no window " + title);
            return id;
        }

        // Starts a boot loader stand-in on a free port and returns the port.
        int Card(string script, string args = "")
        {
            var card = new Devices.StandIn(script, args);
            cards.Add(card);
            return card.Port;
        }

        // Connects to the card's control port as a second client: what the card says to its clients is added to said,
        // and each time all of it is handed to seen.
        TcpClient Listen(int port, StringBuilder said, Action<string> seen = null)
        {
            var client = new TcpClient("127.0.0.1", port);
            undo.Add(client.Close);
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                int n;
                try
                {
                    while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        string all;
                        lock (said) all = said.Append(Encoding.ASCII.GetString(buffer, 0, n)).ToString();
                        if (seen != null) seen(all);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return client;
        }

        static void Tell(TcpClient card, string commands)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(commands);
            card.GetStream().Write(bytes, 0, bytes.Length);
        }

        static string Text(StringBuilder said) { lock (said) return said.ToString(); }

        Process Start(ProcessStartInfo info)
        {
            Process p = Process.Start(info);
            started.Add(p);
            return p;
        }

        static string Stubs([CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(source) })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "stubs/activate_window.py"))) return Path.Combine(d.FullName, "stubs");
            throw new DirectoryNotFoundException("stubs");
        }

        static string Example(string file = null)
        {
            string folder = Path.Combine(Path.GetDirectoryName(Stubs()), "Lorlerix.FirmwareMgr/example/Firmware");
            return file == null ? folder : File.ReadAllText(Path.Combine(folder, file), System.Text.Encoding.GetEncoding(28591));
        }

        // Writes (or with null removes) a file and remembers how to put the old one back.
        void Put(string path, string content)
        {
            byte[] old = File.Exists(path) ? File.ReadAllBytes(path) : null;
            undo.Add(() =>
            {
                if (old != null) File.WriteAllBytes(path, old);
                else if (File.Exists(path)) File.Delete(path);
            });
            if (content == null) { if (File.Exists(path)) File.Delete(path); return; }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content, System.Text.Encoding.GetEncoding(28591));
        }

        public void Dispose()
        {
            foreach (Process p in started)
            {
                // waited for, so that the next test finds no window of this run
                try { if (!p.HasExited) { p.Kill(); p.WaitForExit(5000); } } catch (InvalidOperationException) { }
                p.Dispose();
            }
            foreach (Devices.StandIn card in cards) card.Dispose();
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            Directory.Delete(dir, true);
        }
    }
}
