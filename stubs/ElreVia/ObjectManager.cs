// Stand-in of the ElreVia host: its object manager, which holds the objects of the projects in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.Core.Objects
{
  public sealed class ObjectManager : IObjectManager, IObjectFactoryManager
  {
    private sealed class MetaObject : IMetaObject, IMetaObjectStub
    {
      public int Handle;
      public Guid ObjectGuid { get; set; }
      public Guid ParentObjectGuid { get; set; }
      public string Name;
      public IObject Object { get; set; }
      public Type ObjectType => Object.GetType();
    }

    private readonly List<MetaObject> _objects = new List<MetaObject>();
    private int _lastHandle;

    public Dictionary<Type, IObjectFactory[]> Factories { get; } = new Dictionary<Type, IObjectFactory[]>();

    public IObjectFactoryManager ObjectFactoryManager => this;

    public IObjectFactory[] GetFactories(Type objectType) => Factories.GetValueOrDefault(objectType);

    public int CreateProject() => ++_lastHandle;

    internal IEnumerable<IObject> AllObjects => _objects.Select(o => o.Object);

    private MetaObject Get(int handle, Guid guid) =>
      _objects.FirstOrDefault(o => o.Handle == handle && o.ObjectGuid == guid) ?? throw new ArgumentException($"No object {guid} in project {handle}.");

    public Guid[] GetAllObjects(int handle) => _objects.Where(o => o.Handle == handle).Select(o => o.ObjectGuid).ToArray();

    public IMetaObjectStub GetMetaObjectStub(int handle, Guid guid) => Get(handle, guid);

    public IMetaObject GetObjectToRead(int handle, Guid guid) => Get(handle, guid);

    public IMetaObject GetObjectToModify(int handle, Guid guid)
    {
      var stored = Get(handle, guid);
      return new MetaObject { Handle = handle, ObjectGuid = guid, Object = stored.Object };
    }

    public void SetObject(IMetaObject metaObject, bool commit, object tag)
    {
      var modified = (MetaObject)metaObject;
      if (commit)
        Get(modified.Handle, modified.ObjectGuid).Object = modified.Object;
    }

    public string GetUniqueName(int handle, Guid parentGuid, Guid nameSpace, string baseName, out Guid existingGuid)
    {
      var siblings = _objects.Where(o => o.Handle == handle && o.ParentObjectGuid == parentGuid).ToList();
      existingGuid = siblings.FirstOrDefault(o => o.Name == baseName)?.ObjectGuid ?? Guid.Empty;
      var name = baseName;
      for (int i = 1; siblings.Any(o => o.Name == name); i++)
        name = $"{baseName}_{i}";
      return name;
    }

    public Guid AddObject(int handle, Guid parentGuid, Guid guid, IObject obj, string name, int index)
    {
      _objects.Add(new MetaObject { Handle = handle, ObjectGuid = guid, ParentObjectGuid = parentGuid, Name = name, Object = obj });
      return guid;
    }
  }

  public sealed class ObjectFactory : IObjectFactory
  {
    private readonly Func<IObject> _create;

    public ObjectFactory(string name, Func<IObject> create)
    {
      Name = ObjectBaseName = name;
      _create = create;
    }

    public string ObjectBaseName { get; }
    public string Name { get; }
    public Guid Namespace => Guid.Empty;
    public IObject Create() => _create();
  }

  public sealed class Application : IApplicationObject { }
}
