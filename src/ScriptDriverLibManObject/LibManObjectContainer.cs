/*
 * Finds or creates the library manager object under a script project's top level or under a given
 * script object, then returns it wrapped as a script object. Lookup scans every object in the
 * project for one with a matching parent guid whose type implements ILibManObject. When none
 * exists, one is built from the first registered factory and added under that parent.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
  sealed internal class LibManObjectContainer : IScriptLibManObjectContainer
  {
    private readonly IScriptProject _project;
    private readonly Guid _parentGuid;

    private LibManObjectContainer(IScriptProject scriptProject, Guid parentGuid)
    {
      this._project = scriptProject;
      this._parentGuid = parentGuid;
    }

    /// <summary>
    /// Guid.Empty as the parent selects objects with no parent object, that is, the project's top
    /// level.
    /// </summary>
    internal LibManObjectContainer(IScriptProject scriptProject)
      : this(scriptProject, Guid.Empty)
    {
    }

    internal LibManObjectContainer(IScriptObject scriptObject)
      : this(scriptObject.project.BaseObject, scriptObject.guid)
    {
    }

    public bool has_library_manager
    {
      get { return FindLibMan() != null; }
    }

    public IExtendedObject<IScriptObject> get_library_manager()
    {
      Guid id;
      var metaObjectStub = FindLibMan();
      if (metaObjectStub != null)
        id = metaObjectStub.ObjectGuid;
      else
        id = CreateLibMan();
      return APEnvironment.ScriptDriverProjects.CreateScriptObject(_project.Extender, id);
    }

    private IMetaObjectStub FindLibMan()
    {
      foreach (Guid id in APEnvironment.ObjectMgr.GetAllObjects(_project.handle))
      {
        var objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(_project.handle, id);
        // The first match in the object manager's enumeration order is returned, so any further
        // library manager under the same parent is not seen.
        if (objectStub.ParentObjectGuid == _parentGuid && typeof(ILibManObject).IsAssignableFrom(objectStub.ObjectType))
          return objectStub;
      }
      return null;
    }

    private Guid CreateLibMan()
    {
      var factories = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactories(typeof(ILibManObject));
      if (factories == null || factories.Length == 0)
        throw new InvalidOperationException(Resources.NoLibManObjectFactoriesFound);

      var factory = factories[0];

      // The name falls back from the factory's base name to its name, then to a fixed text.
      // GetUniqueName then makes it unique among that parent's objects in the factory namespace.
      var name = factory.ObjectBaseName ?? factory.Name ?? "Library Manager";
      var uniqueName = APEnvironment.ObjectMgr.GetUniqueName(_project.handle, _parentGuid, factory.Namespace, name, out _);
      var baseObject = (ILibManObject)factory.Create();
      return APEnvironment.ObjectMgr.AddObject(_project.handle, _parentGuid, Guid.NewGuid(), baseObject, uniqueName, -1);
    }
  }
}
