// Stand-in for RemoteConfigSetting.exe (a separate product): prints the /PortName, /PortSettings and /Timeout it was
// started with, and appends that line to RemoteConfigSetting.log beside it.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string line = "RemoteConfigSetting " + string.Join(" ", args);
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteConfigSetting.log"), line + Environment.NewLine);
    }
}
