/*
 * Exercises the DeskController host end to end: saved settings, the main window, the TCP server
 * with its UDP discovery reply, and per-button macro queues. Settings go to a temporary folder
 * named by XDG_CONFIG_HOME, which each test instance empties first, so Setting.Save and
 * Setting.Load see only what the test wrote. Network tests pick a free loopback port, start a
 * TcpServer on it and talk to it as a guest would. They wait on events or poll with timeouts
 * instead of blocking. ButtonActionTests sends every macro step through a Message handler that
 * blocks on a semaphore, so each test decides when steps finish and can count how many overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeskController;
using Xunit;

public class DeskControllerTests
{
    static readonly string home = Path.Combine(Path.GetTempPath(), "deskcontroller-test");

    /// <summary>
    /// xUnit builds a new instance per test, so this runs before every test, and deleting the
    /// folder removes any settings file an earlier test saved.
    /// </summary>
    public DeskControllerTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // The adapter variable is set back to "lo" here because the adapter test overwrites it for
        // the whole process.
        Environment.SetEnvironmentVariable("WINRT_STUB_INTERNET_ADAPTER", "lo");
        if (Directory.Exists(home))
            Directory.Delete(home, true);
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port; the listener is stopped again so the
    /// server under test can bind the same number.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Polls up to 200 times with 20 ms sleeps, about four seconds, and pumps the message loop each
    /// time so window work queued to this thread can run; the final Assert.True turns a timeout
    /// into a test failure.
    /// </summary>
    static void WaitFor(Func<bool> cond)
    {
        for (int i = 0; i < 200 && !cond(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(cond());
    }

    [Fact]
    public void StartShowsTheLoopbackAddressWithTheLanPort()
    {
        int port = FreePort();
        // Saving before the form is created means the window starts from this port.
        var s = new Setting { LanPort = port };
        s.Save();
        using (var form = new MainForm())
        {
            form.Show();
            WaitFor(() => form.lblAddress.Text == "Address: 127.0.0.1:" + port);
        }
    }

    /// <summary>
    /// Sends the discovery greeting as a UDP datagram to the same port number the TCP server uses
    /// and returns the reply text. The 300 ms pause gives Start time to bind, and the 5 s receive
    /// timeout makes a missing reply throw instead of hang. Receive overwrites remote with the
    /// sender's endpoint.
    /// </summary>
    static string Discover()
    {
        int port = FreePort();
        new TcpServer().Start(port);
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        udp.Client.ReceiveTimeout = 5000;
        byte[] hello = Encoding.UTF8.GetBytes("DeskContGuest");
        var remote = new IPEndPoint(IPAddress.Loopback, port);
        Thread.Sleep(300);
        udp.Send(hello, hello.Length, remote);
        return Encoding.UTF8.GetString(udp.Receive(ref remote));
    }

    [Fact]
    public void DiscoveryDatagramIsAnsweredWithTheAddress()
    {
        Assert.Equal("DeskContHost:127.0.0.1", Discover());
    }

    [Fact]
    public void DiscoveryIsAnsweredWhenTheInternetAdapterHasNoIPv4Address()
    {
        // Looks for any adapter with no IPv4 unicast address, such as one that carries only IPv6.
        NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(n => !n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
        // Nothing to show on a machine whose every adapter has an IPv4 address
        if (nic == null)
            return;
        // The reply must still come, and only its prefix is checked because the address after it
        // depends on the machine.
        Environment.SetEnvironmentVariable("WINRT_STUB_INTERNET_ADAPTER", nic.Name);
        Assert.StartsWith("DeskContHost:", Discover());
    }

    [Fact]
    public void GuestButtonsRunTheirMacrosUntilItDisconnects()
    {
        int port = FreePort();
        var setting = new Setting { LogOnly = false };
        var log = new List<string>();
        var ended = new ManualResetEvent(false);
        var server = new TcpServer();
        // Each accepted guest raises CreateNetwork, and this handler wires a ControllerNetwork to
        // that connection. Message fires off the test thread, so the shared log is only touched
        // under its lock.
        server.CreateNetwork += (sender, sdata) =>
        {
            var cn = new ControllerNetwork(sender, sdata, setting);
            cn.Message += (t, m) => { lock (log) log.Add(t + " " + m); };
            cn.Start();
        };
        // DisposeNetwork signals that the server has torn down the guest's connection, which is
        // checked after the client closes.
        server.DisposeNetwork += sender => ended.Set();
        server.Start(port);
        Thread.Sleep(300);

        var guest = new TcpClient("127.0.0.1", port);
        Stream st = guest.GetStream();
        // button 7, Reserve: down = KeyDown 'A', up = KeyUp 'A'; button 8, Immediate: right mouse button
        st.Write(new byte[] { 1, 7, 1, 2, 0, 0x41, 2, 1, 0x41, 1, 8, 2, 2, 2, 1, 2, 3, 1 }, 0, 18);
        st.Write(new byte[] { 2, 7, 1 }, 0, 3);
        // The first step must be logged before the rest of the bytes are sent; three entries are
        // expected in all, each made of the type and the message joined by a space.
        WaitFor(() => { lock (log) return log.Count == 1; });
        st.Write(new byte[] { 2, 7, 0, 2, 8, 1 }, 0, 6);
        WaitFor(() => { lock (log) return log.Count == 3; });
        // The key entries are filtered out and compared in order, while the mouse entry is only
        // checked for presence, so the test does not depend on how it interleaves with them.
        Assert.Equal(new[] { "WiFi KeyDown 65", "WiFi KeyUp 65" }, log.Where(m => m.Contains("Key")));
        Assert.Contains("WiFi MouseDown 1", log);
        guest.Close();
        Assert.True(ended.WaitOne(5000));
    }

    [Fact]
    public void ABindThatFailsReachesTheErrorEvent()
    {
        // Holding a listener open on a port makes the server's bind on that port fail.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        Exception error = null;
        var done = new ManualResetEvent(false);
        var server = new TcpServer();
        server.NetworkError += (s, ex) => { error = ex; done.Set(); };
        // Start returns normally, and the failure arrives through NetworkError as a
        // SocketException, so the test waits on the event.
        server.Start(((IPEndPoint)taken.LocalEndpoint).Port);
        Assert.True(done.WaitOne(5000));
        Assert.IsType<SocketException>(error);
        taken.Stop();
    }

    [Fact]
    public void SettingsAreSavedWithTheirPasswordEncryptedAndLoadedBack()
    {
        var s = new Setting { EnableLan = false, LanPort = 3001, LogOnly = true, Password = "secret" };
        s.Save();
        // The file may sit in a subfolder of home, so all directories are searched, and exactly
        // one match is required.
        string file = Directory.GetFiles(home, "DeskControll.dat", SearchOption.AllDirectories).Single();
        Assert.DoesNotContain("secret", File.ReadAllText(file));
        var t = new Setting();
        t.Load();
        Assert.False(t.EnableLan);
        Assert.Equal(3001, t.LanPort);
        Assert.True(t.LogOnly);
        Assert.Equal("secret", t.Password);

        // Writes tab-separated key and value lines with a non-numeric port and a password that is
        // not Base64. The bad port loads as 2858 and the bad password as an empty string, and the
        // valid logonly line is still read.
        File.WriteAllText(file, "lanport\tabc\nlogonly\tTrue\npassword\tnot-base64\n");
        t = new Setting();
        t.Load();
        Assert.Equal(2858, t.LanPort);
        Assert.True(t.LogOnly);
        Assert.Equal("", t.Password);
    }

    [Fact]
    public void SettingsChangedInTheWindowAreSavedOnClose()
    {
        // Closing the window is what stores the changed checkbox and port values, which a fresh
        // Setting then loads.
        using (var form = new MainForm())
        {
            form.Show();
            form.chkLan.Checked = false;
            form.numPort.Value = 4000;
            form.chkLogOnly.Checked = true;
            form.Close();
        }
        var s = new Setting();
        s.Load();
        Assert.False(s.EnableLan);
        Assert.Equal(4000, s.LanPort);
        Assert.True(s.LogOnly);
    }
}

public class ButtonActionTests
{
    /// <summary>
    /// running counts steps now inside the Message handler, most is the highest such count seen,
    /// and done counts finished steps; all three change on the threads that raise Message, hence
    /// Interlocked.
    /// </summary>
    int running, most, done;
    List<string> steps = new List<string>();
    /// <summary>
    /// Starts at zero, so every step blocks until a test releases a permit or 5 s pass.
    /// </summary>
    SemaphoreSlim gate = new SemaphoreSlim(0);

    /// <summary>
    /// With LogOnly set, each step raises Message, and the handler records its text, tracks the
    /// peak of overlapping steps and blocks on gate. The down and up byte arrays yield the "KeyDown
    /// 1" and "KeyUp 1" steps the tests expect.
    /// </summary>
    ButtonAction Make(MacroTask task)
    {
        var cn = new ControllerNetwork(new TcpServer(), null, new Setting { LogOnly = true });
        cn.Message += (t, m) =>
        {
            int now = Interlocked.Increment(ref running);
            lock (steps) { steps.Add(m); most = Math.Max(most, now); }
            gate.Wait(5000);
            Interlocked.Decrement(ref running);
            Interlocked.Increment(ref done);
        };
        return new ButtonAction(cn, task, new byte[] { 0, 1 }, new byte[] { 1, 1 });
    }

    /// <summary>
    /// Waits up to about 5 s for count steps to finish, then 100 ms more so a step that should not
    /// run has time to show up.
    /// </summary>
    void Settle(int count)
    {
        for (int i = 0; i < 250 && done < count; i++)
            Thread.Sleep(20);
        Thread.Sleep(100);
    }

    [Fact]
    public void ExcludePassesOnlyChangesOfDirection()
    {
        ButtonAction b = Make(MacroTask.Exclude);
        // Releasing the gate first lets each step finish at once.
        gate.Release(10);
        b.AppendTask(true);
        Settle(1);
        // A second press in the same direction produces no step, while the release after it does.
        b.AppendTask(true);
        b.AppendTask(false);
        Settle(2);
        Assert.Equal(new[] { "KeyDown 1", "KeyUp 1" }, steps);
    }

    [Fact]
    public void ReserveQueuesAHundredRequestsAndRunsThemOneAtATime()
    {
        ButtonAction b = Make(MacroTask.Reserve);
        // The first step holds on the closed gate while the other requests arrive; of the 101
        // requests only 100 ever produce a step, and most staying 1 shows that no two ran at once.
        for (int i = 0; i < 101; i++)
            b.AppendTask(i % 2 == 0);
        gate.Release(101);
        Settle(100);
        Assert.Equal(100, steps.Count);
        Assert.Equal(1, most);
    }

    [Fact]
    public void ImmediateRunsRequestsAtOnce()
    {
        ButtonAction b = Make(MacroTask.Immediate);
        b.AppendTask(true);
        b.AppendTask(true);
        // Neither step can finish before the gate opens, so running reaching 2 proves both started
        // together.
        for (int i = 0; i < 250 && running < 2; i++)
            Thread.Sleep(20);
        Assert.Equal(2, running);
        gate.Release(2);
        Settle(2);
    }

    [Fact]
    public void StopDropsNewAndWaitingRequests()
    {
        ButtonAction b = Make(MacroTask.Reserve);
        b.AppendTask(true);
        // The first request is held inside its step, the second is waiting when Stop is called,
        // and a third comes after Stop; releasing three permits shows that only the first ever
        // runs.
        for (int i = 0; i < 250 && running < 1; i++)
            Thread.Sleep(20);
        b.AppendTask(false);
        Thread.Sleep(100);
        b.Stop();
        b.AppendTask(true);
        gate.Release(3);
        Settle(1);
        Assert.Equal(new[] { "KeyDown 1" }, steps);
    }
}
