// Stand-in of the ElreVia host: creates its services and registers them, as the host does when it starts.
using System;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;

namespace PELTELOR.ElreVia
{
  public sealed class Host
  {
    public ManagedLibraryManager Libraries { get; } = new ManagedLibraryManager();
    public ObjectManager Objects { get; } = new ObjectManager();
    public ScriptDriverProjects Projects { get; } = new ScriptDriverProjects();
    public HostServices Services { get; } = new HostServices();
    public ScriptExecutor Executor { get; } = new ScriptExecutor();

    public Host()
    {
      ComponentModel.Singleton = new ComponentModel();
      foreach (var service in new object[] { Libraries, Objects, Projects, Services, Executor.Engine, new LanguageModelManager() })
        ComponentModel.Singleton.Register(service);
      Objects.Factories[typeof(ILibManObject)] = new IObjectFactory[] { new ObjectFactory("Library Manager", () => new LibManObject.LibManObject()) };
    }

    /// <summary>Creates a project holding one application object; gives both as script objects.</summary>
    public IExtendedObject<IScriptProject> CreateProject(out IExtendedObject<IScriptObject> application)
    {
      var extender = new ScriptExtender(Objects.CreateProject(), Projects.Extenders);
      var guid = Objects.AddObject(extender.Project.BaseObject.handle, Guid.Empty, Guid.NewGuid(), new Application(), "Application", -1);
      application = Projects.CreateScriptObject(extender, guid);
      return extender.Project;
    }
  }
}
