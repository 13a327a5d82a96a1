// The installer's host, for trying it out: what installutil or an MSI does, as Mono's installutil
// does not hand KEY=value arguments to Context. Mono's InstallContext(null, args) lowercases whole
// arguments (values too) and keeps a leading / or -, so the arguments are parsed here. Run as
// InstallExample.exe TARGETSITE=/LM/W3SVC/1 TARGETVDIR=RSS TARGETDIR=<folder>
using System;
using System.Collections;
using System.Configuration.Install;
using RssReporter.Configure;

static class Program
{
    static int Main(string[] args)
    {
        var context = new InstallContext();
        foreach (string arg in args)
        {
            int i = arg.IndexOf('=');
            if (i > 0) context.Parameters[arg.Substring(0, i)] = arg.Substring(i + 1);
        }
        var installer = new RssReporterIntaller { Context = context };
        try { installer.Install(new Hashtable()); }
        catch (InstallException e) { Console.Error.WriteLine(e.Message); return 1; }
        return 0;
    }
}
