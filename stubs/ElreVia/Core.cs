// Stand-in of the ElreVia host: the core API that the driver calls.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core
{
  public interface IEngine
  {
    IProgressCallback StartLengthyOperation();
  }

  public interface IProgressCallback
  {
    void NextTask(string stTask, int nItemsTotal, string stItemsUnit);
    void TaskProgress(string stItem);
    void TaskProgress(string stItem, int nItemsCompletedIncrement);
    void Finish();
    bool Abortable { get; set; }
    bool Aborting { get; }
  }

  public static class VersionText
  {
    public static Version ToVersion(this string version) => Version.Parse(version);
  }
}

namespace PELTELOR.ElreVia.Core.Messages
{
  public enum Severity { Information, Warning, Error }
}

namespace PELTELOR.ElreVia.Core.Components
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class TypeGuidAttribute : Attribute
  {
    public TypeGuidAttribute(string guid) { }
  }
}

namespace PELTELOR.ElreVia.Core.ComponentModel
{
  public interface IDependencyInjectable
  {
    void InjectionComplete();
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class InjectSingleInstanceAttribute : Attribute
  {
    public bool Shared { get; set; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class InjectMultipleInstancesAttribute : Attribute
  {
    public bool Shared { get; set; }
  }

  public interface ISharedSingleInstanceProvider<T>
  {
    T Value { get; }
  }

  public interface ISharedMultipleInstancesProvider<T>
  {
    IEnumerable<T> Value { get; }
  }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
  public interface IExpression { }

  public interface IScanner { }

  public interface IParser
  {
    IExpression ParseOperand();
  }

  public interface ILanguageModelManager
  {
    IScanner CreateScanner(string text, bool verbatim, bool includeComments, bool includeWhitespace, bool allowPragmas);
    IParser CreateParser(IScanner scanner);
  }
}

namespace PELTELOR.ElreVia.Core.Objects
{
  public interface IObject { }

  public interface IMetaObjectStub
  {
    Guid ObjectGuid { get; }
    Guid ParentObjectGuid { get; }
    Type ObjectType { get; }
  }

  public interface IMetaObject
  {
    IObject Object { get; }
  }

  public interface IObjectFactory
  {
    string ObjectBaseName { get; }
    string Name { get; }
    Guid Namespace { get; }
    IObject Create();
  }

  public interface IObjectFactoryManager
  {
    IObjectFactory[] GetFactories(Type objectType);
  }

  public interface IObjectManager
  {
    IObjectFactoryManager ObjectFactoryManager { get; }
    Guid[] GetAllObjects(int handle);
    IMetaObjectStub GetMetaObjectStub(int handle, Guid guid);
    string GetUniqueName(int handle, Guid parentGuid, Guid nameSpace, string baseName, out Guid existingGuid);
    Guid AddObject(int handle, Guid parentGuid, Guid guid, IObject obj, string name, int index);
    IMetaObject GetObjectToRead(int handle, Guid guid);
    IMetaObject GetObjectToModify(int handle, Guid guid);
    void SetObject(IMetaObject metaObject, bool commit, object tag);
  }
}
