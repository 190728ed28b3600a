// Stand-in of the ElreVia host: the scripting API that the driver implements and calls.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.ScriptEngine
{
  public interface IScriptEngine
  {
    IList<object> CreatePythonTuple(params object[] items);
  }

  public interface IScriptExecutor
  {
    IScriptEngine Engine { get; }
    void ProvideObjectForScript(string name, object obj);
    void AddScriptMessage(Severity severity, string text);
  }

  public interface IScriptDriver
  {
    void OnDriverLoad(IScriptExecutor executor);
  }

  public interface IBaseObject<T> where T : IBaseObject<T> { }

  public interface IExtendedObject<T> where T : IBaseObject<T>
  {
    T BaseObject { get; }
  }

  public interface IObjectExtender
  {
    IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>;
    IEnumerable<Type> ExtendableTypes { get; }
  }

  public interface IScriptProject : IBaseObject<IScriptProject>
  {
    int handle { get; }
    ScriptExtender Extender { get; }
  }

  public interface IScriptObject : IBaseObject<IScriptObject>
  {
    int handle { get; }
    Guid guid { get; }
    IExtendedObject<IScriptProject> project { get; }
  }

  public interface IScriptDriverProjects
  {
    IExtendedObject<IScriptObject> CreateScriptObject(ScriptExtender extender, Guid guid);
  }
}

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
  public interface IManagedLib : IEquatable<IManagedLib>
  {
    string displayname { get; }
    string company { get; }
    string title { get; }
    Version version { get; }
    string default_namespace { get; }
    IList<object> dependencies { get; }
    IList<object> categories { get; }
  }

  public interface ILibCategory : IComparable<ILibCategory>, IEquatable<ILibCategory>
  {
    Guid guid { get; }
    ILibCategory parent { get; }
    string default_name { get; }
    string name { get; }
    string localized_name { get; }
    Version version { get; }
  }

  public interface ILibRepository : IEquatable<ILibRepository>
  {
    bool editable { get; }
    string name { get; }
    string root_folder { get; }
  }

  public interface ILibManager
  {
    IList<object> repositories { get; }
    ILibRepository insert_repository(string rootfolder, string name, int index);
    void move_repository(ILibRepository repository, int iNewIndex);
    void remove_repository(ILibRepository repository, bool bDeleteOnDisk);
    void update_repository(ILibRepository repository, string newName, string newLocation, bool copyLibraries);
    string get_file_path(IManagedLib library);
    IList<object> categories { get; }
    IList<object> top_level_categories { get; }
    ILibCategory get_category(Guid guid);
    IManagedLib install_library(string filepath, ILibRepository repository, bool overwrite);
    void uninstall_library(ILibRepository repository, IManagedLib library);
    IManagedLib get_library(string name, ILibRepository repository);
    IList<object> get_all_libraries(ILibRepository repository);
    IList<object> get_all_libraries(bool excludeShadowedLibs);
    IList<object> find_library(string displayName);
  }

  public interface IScriptDriverLibManObject
  {
    ILibCategory Wrap(ILibraryCategory category);
    ILibRepository Wrap(IManagedLibraryRepository repository);
    IManagedLib Wrap(IManagedLibrary library);
    ILibraryCategory Unwrap(ILibCategory scriptCategory);
    IManagedLibrary Unwrap(IManagedLib scriptLibrary);
    IManagedLibraryRepository Unwrap(ILibRepository scriptRepository);
  }

  public interface IScriptLibManObjectMarker
  {
    bool is_libman { get; }
  }

  public interface IScriptLibManObjectContainer
  {
    bool has_library_manager { get; }
    IExtendedObject<IScriptObject> get_library_manager();
  }

  public interface IScriptLibraryParameters : IEnumerable<string>
  {
    int __len__();
    string this[string name] { get; set; }
  }

  public interface IScriptLibraryReference
  {
    long id { get; }
    bool is_placeholder { get; }
    bool is_managed { get; }
    string name { get; }
    string @namespace { get; set; }
    bool system_library { get; }
    IList<IScriptLibraryReference> get_dependencies();
    IScriptLibraryParameters parameters { get; }
    bool hide_when_referenced_as_depencency { get; set; }
    bool publish_symbols_in_container { get; set; }
    bool qualified_only { get; set; }
    bool optional { get; set; }
  }

  public interface IScriptManagedLibraryReference : IScriptLibraryReference
  {
    IManagedLib managed_library { get; }
  }

  public interface IScriptPlaceholderReference : IScriptLibraryReference
  {
    string placeholder_name { get; }
    string default_resolution { get; set; }
    string effective_resolution { get; }
    bool is_redirected { get; }
    string get_redirection();
    void set_redirection(string fixed_resolution = "");
    string resolution_info { get; }
    Guid resolver_guid { get; }
  }

  public interface IScriptLibraryReferences : IEnumerable<IScriptLibraryReference>
  {
    int __len__();
    IScriptLibraryReference this[string name] { get; }
    IScriptLibraryReference this[long id] { get; }
  }

  public interface IScriptLibManObject3 : IScriptLibManObjectMarker, IScriptLibraryReferences
  {
    IList<string> get_libraries(bool recursive);
    void add_library(string name);
    void add_library(IManagedLib library);
    void add_placeholder(string name, string default_resolution);
    void add_placeholder(string name, IManagedLib default_resolution);
    void remove_library(string name);
    IScriptLibraryReferences references { get; }
    void download_missing_libraries();
  }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
  public interface IApplicationObject : Core.Objects.IObject { }
}

namespace PELTELOR.ElreVia.ProjectInfoObject
{
  public interface IProjectInfoObject { }
}
