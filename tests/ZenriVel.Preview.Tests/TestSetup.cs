/*
 * Starts the preview library once per test process on a temporary data folder and builds laid-out
 * props, previews and groups for tests. Prop sets the parameters, then runs Init,
 * UpdateChannelGrid and Update in that order. Preview adds props before Init and groups after it.
 * StartWebServer runs python3's http.server on a free loopback port and waits for it to accept
 * connections.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZenriVel.DotNetShared;

// PreviewCollections is static: the tests share it and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenriVel.Preview.Tests;

/// <summary>
/// Starts the library once, as a program does, on a data folder of its own.
/// </summary>
internal static class TestSetup
{
    /// <summary>
    /// The process id keeps separate test runs from writing into the same folder.
    /// </summary>
    public static readonly string DataDirectory =
        Path.Combine(Path.GetTempPath(), "zenrivel-preview-tests-" + Environment.ProcessId);

    public static string PreviewsFile => Path.Combine(DataDirectory, "Previews", PreviewCollections.PreviewFileName);

    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the build output, one parent at a time, until it reaches the folder
            // that holds the solution file.
            while (!File.Exists(Path.Combine(dir.FullName, "ZenriVel.Preview.slnx")))
                dir = dir.Parent!;
            return dir.FullName;
        }
    }

    public static void Init()
    {
        // PreviewCollections is static and is set up only once. DataDirectory therefore has to be
        // assigned before the first Init, because later calls return here.
        if (PreviewCollections.IsInitialized)
            return;
        LORPath.DataDirectory = DataDirectory;
        PreviewCollections.Init();
    }

    /// <summary>
    /// A laid-out prop of the shape, its channels starting at LOR unit 1 circuit 1 (or DMX
    /// universe 1 channel 1). parms are the shape parameters from index 0.
    /// </summary>
    public static PropClass Prop(string name, string shape, PropStringType stringType, LORDeviceType deviceType, params int[] parms)
    {
        Init();
        var prop = new PropClass(null) { Name = name, StringType = stringType, ShapeName = shape, DeviceType = deviceType };
        // Traditional props also need a traditional type and colors, which the other string types
        // skip.
        if (stringType == PropStringType.Traditional)
        {
            prop.TraditionalType = PropTraditionalType.Multicolor_string_1_ch;
            prop.TraditionalColors = "Red";
        }

        // The shape's first start location is used, or "n/a" if the shape lists none.
        prop.StartLocation = prop.ShapeObject.StartLocations.FirstOrDefault() ?? "n/a";
        for (var i = 0; i < parms.Length; i++)
            prop.SetParm(i, parms[i]);
        // Parameters are set before Init, and the channel grid is built after it, before Update
        // fills in the nodes.
        prop.Init();
        prop.UpdateChannelGrid(true);
        prop.Update();
        return prop;
    }

    public static PropClass Matrix(string name, int strings, int lights, LORDeviceType deviceType = LORDeviceType.LOR) =>
        Prop(name, "Matrix-Vertical-Rectangle", PropStringType.RGB, deviceType, strings, lights, 0);

    public static PreviewClass Preview(params PropOrGroupBase[] items)
    {
        var preview = new PreviewClass(null) { Name = "Preview" };
        foreach (var prop in items.OfType<PropClass>())
            preview.AddPropOrGroup(prop);
        // Groups are added only after Init, once the props are in the preview.
        preview.Init();
        preview.AddGroups(items.OfType<PropGroup>().ToList());
        return preview;
    }

    public static PropGroup Group(string name, PropGroupArrangement arrangement, params PropOrGroupBase[] members)
    {
        var group = new PropGroup(null) { Name = name, Arrangement = arrangement };
        group.AddMembers(members);
        return group;
    }

    /// <summary>
    /// Serves stubs/webserver on 127.0.0.1 with python3 until disposed; returns its address.
    /// </summary>
    public static (Process Server, string Url) StartWebServer()
    {
        // Port 0 lets the OS pick a free port. The listener is stopped right away so that python3
        // can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var server = Process.Start(new ProcessStartInfo("python3")
        {
            ArgumentList = { "-m", "http.server", "--bind", "127.0.0.1", port.ToString(), "--directory", Path.Combine(RepoRoot, "stubs", "webserver") },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        // Tries up to 100 connections 100 ms apart, about 10 seconds in all. The URL is returned
        // whether or not a connection succeeded.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        return (server, $"http://127.0.0.1:{port}");
    }
}
