// Stand-in of the ElreVia host: its script engine (IronPython), script executor and the script objects of projects.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using IronPython.Hosting;
using IronPython.Runtime;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine
{
  public sealed class PythonScriptEngine : IScriptEngine
  {
    internal static readonly Microsoft.Scripting.Hosting.ScriptEngine Python = IronPython.Hosting.Python.CreateEngine();

    public IList<object> CreatePythonTuple(params object[] items) => new PythonTuple(items);
  }

  public sealed class ScriptExecutor : IScriptExecutor
  {
    public IScriptEngine Engine { get; } = new PythonScriptEngine();

    public Dictionary<string, object> Globals { get; } = new Dictionary<string, object>();

    public void ProvideObjectForScript(string name, object obj) => Globals[name] = obj;

    public void AddScriptMessage(Severity severity, string text) => Console.WriteLine($"{severity}: {text}");

    public void ExecuteFile(string path) => PythonScriptEngine.Python.ExecuteFile(path, PythonScriptEngine.Python.CreateScope(Globals));
  }

  /// <summary>Makes the extended objects of one project: a base object joined with what the registered extenders give it.</summary>
  public sealed class ScriptExtender
  {
    private readonly IEnumerable<IObjectExtender> _extenders;

    public ScriptExtender(int handle, IEnumerable<IObjectExtender> extenders)
    {
      _extenders = extenders;
      Project = Extend<IScriptProject>(new ScriptProject(handle, this));
    }

    public IExtendedObject<IScriptProject> Project { get; }

    public IExtendedObject<T> Extend<T>(T baseObject) where T : IBaseObject<T> => new ExtendedObject<T>(baseObject, _extenders);
  }

  /// <summary>A script sees the members of the base object and of all its extensions.</summary>
  public sealed class ExtendedObject<T> : DynamicObject, IExtendedObject<T> where T : IBaseObject<T>
  {
    private readonly object[] _parts;

    public ExtendedObject(T baseObject, IEnumerable<IObjectExtender> extenders)
    {
      BaseObject = baseObject;
      _parts = extenders.Where(e => e.ExtendableTypes.Any(t => t.IsInstanceOfType(baseObject)))
        .SelectMany(e => e.GetExtensions(this)).Prepend(baseObject).ToArray();
    }

    public T BaseObject { get; }

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
      foreach (var part in _parts)
        if (PythonScriptEngine.Python.Operations.TryGetMember(part, binder.Name, out result))
          return true;
      result = null;
      return false;
    }
  }

  public sealed class ScriptProject : IScriptProject
  {
    public ScriptProject(int handle, ScriptExtender extender)
    {
      this.handle = handle;
      Extender = extender;
    }

    public int handle { get; }
    public ScriptExtender Extender { get; }
  }

  public sealed class ScriptObject : IScriptObject
  {
    public ScriptObject(IExtendedObject<IScriptProject> project, Guid guid)
    {
      this.project = project;
      this.guid = guid;
    }

    public int handle => project.BaseObject.handle;
    public Guid guid { get; }
    public IExtendedObject<IScriptProject> project { get; }
  }

  public sealed class ScriptDriverProjects : IScriptDriverProjects
  {
    public List<IObjectExtender> Extenders { get; } = new List<IObjectExtender>();

    public IExtendedObject<IScriptObject> CreateScriptObject(ScriptExtender extender, Guid guid) =>
      extender.Extend<IScriptObject>(new ScriptObject(extender.Project, guid));
  }
}
