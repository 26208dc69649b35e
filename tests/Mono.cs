/*
 * Starts the built programs under mono with HOME and the working folder set to a test folder. It
 * also hands out those folders under a run directory next to the test assembly, which is deleted
 * when the process ends.
 */
using System;
using System.Diagnostics;
using System.IO;

// Runs the built programs as their users do: under mono, from the test's output folder.
static class Mono
{
    public static string Bin => AppDomain.CurrentDomain.BaseDirectory;

    // The test host's HOME and TMPDIR (obj/test.runsettings, written by Tests.csproj) and every
    // test's folder; removed when the run ends.
    static readonly string Root = Path.Combine(Bin, "run");

    /// <summary>
    /// The handler is hooked to both events, and the Exists check makes a second call do nothing.
    /// </summary>
    static Mono()
    {
        EventHandler remove = (sender, e) => { if (Directory.Exists(Root)) Directory.Delete(Root, true); };
        AppDomain.CurrentDomain.DomainUnload += remove;
        AppDomain.CurrentDomain.ProcessExit += remove;
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Root, "tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static Process Start(string exe, string args, string home, string workDir = null)
    {
        // The program path is quoted so the output folder may contain spaces; args are appended as
        // given, so callers quote their own.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workDir ?? home,
        };
        info.EnvironmentVariables["HOME"] = home;
        // MONO_IOMAP=all lets the programs use Windows-style paths with backslashes and any letter
        // case.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    public static string Run(string exe, string args, string home, string workDir = null)
    {
        using (Process process = Start(exe, args, home, workDir))
        {
            // Standard output is read to the end before waiting, so a child that fills the pipe
            // cannot block; standard error is read only on failure.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new Exception(exe + " exited with " + process.ExitCode + ": " + process.StandardError.ReadToEnd());
            return output;
        }
    }

    /// <summary>
    /// Binds to port 0 so the system picks a free port, then releases it for the caller.
    /// </summary>
    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
