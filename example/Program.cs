// The start: does the ElreVia host's part for the driver, with the host's stand-ins of stubs/ElreVia. It loads the
// driver, registers its object extender, creates a project holding one application and runs the Python script
// given on the command line with the globals librarymanager, proj and app. The download manager installs
// libraries from the folder given as second argument, by default the folder of the script.
using System;
using System.IO;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ScriptDriverLibManObject;

if (args.Length == 0)
{
  Console.Error.WriteLine("usage: dotnet run --project example -- <script.py> [download folder]");
  return 1;
}
var host = new Host();
host.Services.DownloadFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.GetDirectoryName(Path.GetFullPath(args[0])));
new ScriptDriverLibManObject().OnDriverLoad(host.Executor);
host.Projects.Extenders.Add(new LibManObjectExtender());
host.Executor.ProvideObjectForScript("proj", host.CreateProject(out var app));
host.Executor.ProvideObjectForScript("app", app);
host.Executor.ExecuteFile(args[0]);
return 0;
