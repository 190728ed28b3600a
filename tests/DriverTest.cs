/*
 * Base fixture for the driver tests. Each test gets a new Host with the driver loaded into its
 * script executor and LibManObjectExtender registered for projects, so tests and scripts reach the
 * same library manager through the "librarymanager" global, which is kept in Lm. Each test also
 * gets its own temporary root, which Dispose deletes with everything in it. The helpers build on
 * one another: Folder makes or reuses a subfolder, Repo turns one into an appended repository,
 * LibraryFile writes a minimal JSON library, Install installs it, and Run executes a Python file
 * and reads back one global. Tests of all classes run one at a time, so a test that swaps
 * Console.Out cannot catch another test's output.
 */
using System;
using System.IO;
using System.Reflection;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ScriptDriverLibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.ScriptDriverLibManObject.Tests
{
  /// <summary>A host with the driver loaded as the example host loads it, and a temporary folder.</summary>
  public abstract class DriverTest : IDisposable
  {
    protected readonly Host Host = new Host();
    protected readonly ILibManager Lm;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own uniquely named folder
    /// under the system temp folder.
    /// </summary>
    protected readonly string Root = Directory.CreateTempSubdirectory("libman-test").FullName;

    protected DriverTest()
    {
      // The driver receives the executor here and provides its objects to scripts through it,
      // including the global read two lines below.
      new ScriptDriverLibManObject().OnDriverLoad(Host.Executor);
      // ExtendedObject collects its extensions when it is built, so projects the tests create
      // after this line carry the driver's script members, such as get_library_manager.
      Host.Projects.Extenders.Add(new LibManObjectExtender());
      // Tests call the driver's library manager through the same ILibManager interface that
      // scripts see.
      Lm = (ILibManager)Host.Executor.Globals["librarymanager"];
    }

    /// <summary>
    /// Removes every repository folder, library file and script the test made under the root.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, true);

    /// <summary>
    /// CreateDirectory returns an existing folder unchanged, so LibraryFile can call
    /// Folder("files") again and again.
    /// </summary>
    protected string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    /// <summary>
    /// The folder name doubles as the repository name, and index -1 appends the repository after
    /// any existing one.
    /// </summary>
    protected ILibRepository Repo(string name) => Lm.insert_repository(Folder(name), name, -1);

    protected string LibraryFile(string title, string version = "1.0.0.0", string more = "")
    {
      // A second call with the same title and version overwrites the earlier file, because the
      // file name is title-version, as in Base-1.0.0.0.library.
      var file = Path.Combine(Folder("files"), $"{title}-{version}.library");
      File.WriteAllText(file, $"{{\"Title\":\"{title}\",\"Company\":\"ACME\",\"Version\":\"{version}\",\"DefaultNamespace\":\"{title.ToUpperInvariant()}\"{more}}}");
      return file;
    }

    /// <summary>
    /// Writes the library file and installs that file into the repository in one step.
    /// </summary>
    protected IManagedLib Install(ILibRepository repo, string title, string version = "1.0.0.0", string more = "") =>
      Lm.install_library(LibraryFile(title, version, more), repo, false);

    protected object Run(string script, string result)
    {
      var file = Path.Combine(Root, "script.py");
      // Every call overwrites the same script file.
      File.WriteAllText(file, script);
      Host.Executor.ExecuteFile(file);
      // The stub executor builds the script's scope on Globals, so a variable the script assigns
      // is read back here; a name the script never set throws KeyNotFoundException.
      return Host.Executor.Globals[result];
    }

    /// <summary>An implementation of a script interface that is not the driver's.</summary>
    public class Foreign : DispatchProxy
    {
      /// <summary>
      /// Every member call returns null; only the proxy's type matters, because the driver did not
      /// make it.
      /// </summary>
      protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }
  }
}
