// Stand-in of the ElreVia host: the library management API that the driver calls.
using System;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManEditor;

namespace PELTELOR.ElreVia.LibManObject
{
  public interface IManagedLibraryRepository
  {
    string Name { get; set; }
    string RootFolder { get; set; }
    bool Editable { get; }
  }

  public interface IManagedLibrary
  {
    string DisplayName { get; }
    string Company { get; }
    string Title { get; }
    Version Version { get; }
    string DefaultNamespace { get; }
    string[] Dependencies { get; }
  }

  public interface IManagedLibrary2 : IManagedLibrary
  {
    Guid[] CategoryIds { get; }
  }

  public interface ILibraryCategory
  {
    Guid Id { get; }
    Guid ParentCategoryId { get; }
    string DefaultName { get; }
    string Version { get; }
    string GetLocalizedName(CultureInfo culture, bool fallbackToDefault);
  }

  public interface IManagedLibraryManager2
  {
    int RepositoryCount { get; }
    IManagedLibraryRepository[] GetAllRepositories();
    IManagedLibraryRepository InsertRepository(int index, string rootFolder, string name);
    void MoveRepository(IManagedLibraryRepository repository, int newIndex);
    void RemoveRepository(IManagedLibraryRepository repository, bool deleteOnDisk);
    bool CheckConsistency(string rootFolder, out string[] errors);
    IManagedLibrary InstallLibrary(IManagedLibraryRepository repository, string filePath, bool overwrite);
    void UninstallLibrary(IManagedLibraryRepository repository, IManagedLibrary library);
    string GetFilePath(IManagedLibrary library);
    IManagedLibrary GetLibrary(IManagedLibraryRepository repository, string displayName);
    IManagedLibrary[] GetAllLibraries(IManagedLibraryRepository repository);
    IManagedLibrary[] GetAllLibraries(bool excludeShadowed);
    IManagedLibrary FindLibrary(string displayName, out IManagedLibraryRepository repository);
    ILibraryCategory[] GetAllLibraryCategories(bool topLevelOnly);
    ILibraryCategory GetLibraryCategory(Guid id);
  }

  public interface ILibManItem
  {
    long Id { get; }
    string Name { get; }
    string Namespace { get; set; }
    bool SystemLibrary { get; }
    ILibManItem[] GetDependencies();
    void Load();
  }

  public interface ILibManItem2 : ILibManItem
  {
    bool TryLoad();
  }

  public interface ILibManItem3 : ILibManItem2
  {
    LibraryParameterValues GetParameterValues();
  }

  public interface ILibManItem5 : ILibManItem3 { }

  public interface IExtendedLibManItemAttributes
  {
    bool HideWhenReferencedAsDependency { get; set; }
    bool PublishSymbolsInContainer { get; set; }
  }

  public interface IExtendedLibManItemAttributes4 : IExtendedLibManItemAttributes
  {
    bool QualifiedOnly { get; set; }
  }

  public interface IExtendedLibManItemAttributes5 : IExtendedLibManItemAttributes4
  {
    bool Optional { get; set; }
  }

  public interface IManagedLibManItem : ILibManItem
  {
    IManagedLibrary ManagedLibrary { get; }
  }

  public interface IPlaceholderLibManItem : ILibManItem
  {
    string PlaceholderName { get; }
    string DefaultResolution { get; set; }
    IManagedLibrary EffectiveResolution { get; }
  }

  public interface IPlaceholderLibManItem2 : IPlaceholderLibManItem
  {
    Guid ResolverGuid { get; }
  }

  public interface IPlaceholderLibManItem4 : IPlaceholderLibManItem2
  {
    bool RedirectedResolution { get; }
    string ResolutionInfo { get; }
  }

  public interface ILibManObject : IObject
  {
    ILibManItem this[int index] { get; }
    ILibManItem[] GetAllLibraries(bool recursive);
    ILibManItem Find(long id);
    int Add(ILibManItem item);
    void Remove(ILibManItem item);
    ILibManItem CreateManagedLibManItem(IManagedLibrary library);
  }

  public interface ILibManObject2 : ILibManObject
  {
    ILibManItem CreateManagedLibManItem(string displayName, long id);
  }

  public interface ILibManObject3 : ILibManObject2
  {
    ILibManItem CreatePlaceholderLibManItem(string placeholderName, string defaultResolution, long id);
  }

  public interface IPlaceholderRedirection
  {
    string GetRedirectedPlaceholderResolution(string placeholderName);
    void SetRedirectedPlaceholderResolution(string placeholderName, string resolution);
  }

  public interface ILibManObject5 : ILibManObject3
  {
    IPlaceholderRedirection PlaceholderRedirection { get; }
  }

  public interface ILibManObjectSupportsLibraryDownload
  {
    bool LibraryDownloadSupported { get; }
    ILibraryDownloadItem[] CollectUnavailableLibraries();
  }

  public interface ILibraryLoader15
  {
    void ResolveUnboundPlaceholdersRecursively(int handle, Guid libManGuid, ILibManItem item, IProgressCallback progress);
  }
}

namespace PELTELOR.ElreVia.LibManEditor
{
  public interface ILibraryDownloadItem
  {
    string DisplayName { get; }
  }

  public interface ILibraryDownloadManager
  {
    void Download(ILibraryDownloadItem[] items, IProgressCallback progress);
  }
}

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
  public interface IPreCompileUtilities6
  {
    void EnforcePresenceOfAllPreCompileContexts(IProgressCallback progress);
  }

  public interface ILanguageModelUtilities
  {
    object PreCompileUtils { get; }
  }
}
