/*
 * Gives the library manager script driver static access to the platform services it uses, such as
 * the object manager, library loader, script driver projects and library download manager. Every
 * property reads from one DependencyBag, which a Lazy creates on first access, so injection runs
 * once, when any property is first read. The bag's constructor asks the component model to fill
 * its provider properties. Each property here then returns its provider's current value.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.LibManEditor;
using System;
using System.Linq;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
  internal static class APEnvironment
  {
    public static IObjectManager ObjectMgr
    {
      get { return s_bag.Value.ObjectMgrProvider.Value; }
    }

    public static IManagedLibraryManager2 ManagedLibraryMgr
    {
      get { return s_bag.Value.ManagedLibraryMgrProvider.Value; }
    }

    public static ILanguageModelUtilities LanguageModelUtilities
    {
      get { return s_bag.Value.LanguageModelUtilitiesProvider.Value; }
    }

    public static IEngine Engine
    {
      get { return s_bag.Value.EngineProvider.Value; }
    }

    public static IScriptEngine ScriptEngine
    {
      get { return s_bag.Value.ScriptEngineProvider.Value; }
    }

    public static ILanguageModelManager LanguageModelMgr
    {
      get { return s_bag.Value.LanguageModelMgrProvider.Value; }
    }

    public static IScriptDriverProjects ScriptDriverProjects
    {
      // Several script driver projects implementations may be registered. The first one is used,
      // and First throws InvalidOperationException if none is registered.
      get { return s_bag.Value.ScriptDriverProjectsProvider.Value.First(); }
    }

    public static ILibraryLoader15 LibraryLoader
    {
      get { return s_bag.Value.LibraryLoaderProvider.Value; }
    }

    public static ILibraryDownloadManager LibraryDownloadManager
    {
      get { return s_bag.Value.LibraryDownloadManagerProvider.Value; }
    }

    /// <summary>
    /// Lazy in its default mode is thread-safe, so concurrent first reads share one bag and one
    /// injection pass.
    /// </summary>
    private static readonly Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());
  }

  internal class DependencyBag : IDependencyInjectable
  {
    public DependencyBag()
    {
      // Before this call returns, the attributed provider properties below are still null.
      ComponentModel.Singleton.InjectDependencies(this, GetType());
    }

    public void InjectionComplete()
    {
    }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IObjectManager> ObjectMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IManagedLibraryManager2> ManagedLibraryMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILanguageModelUtilities> LanguageModelUtilitiesProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IEngine> EngineProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IScriptEngine> ScriptEngineProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILanguageModelManager> LanguageModelMgrProvider { get; private set; }

    [InjectMultipleInstances(Shared = true)]
    public ISharedMultipleInstancesProvider<IScriptDriverProjects> ScriptDriverProjectsProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILibraryLoader15> LibraryLoaderProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILibraryDownloadManager> LibraryDownloadManagerProvider { get; private set; }
  }
}
