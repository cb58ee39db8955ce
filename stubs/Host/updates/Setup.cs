// Stand-in for the product's installer (no installer runs here), offered by the example update folder. It is a .NET
// program, so Mono's Process.Start runs it with mono whatever its name and file mode (the add-in's download leaves
// it without the executable bit). It installs nothing: it prints where it was launched from and appends that line
// to Setup.log beside itself.
using System;
using System.IO;
using System.Reflection;

public static class Setup {
    public static int Main(string[] args) {
        string path = Assembly.GetExecutingAssembly().Location;
        string line = "[installer] " + path + " launched " + DateTime.Now.ToString("s") + ": the stand-in installer installs nothing";
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(path), "Setup.log"), line + Environment.NewLine);
        return 0;
    }
}
