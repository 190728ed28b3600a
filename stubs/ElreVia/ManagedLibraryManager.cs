// Stand-in of the ElreVia host: its library repositories. A library is a *.library file, a small JSON text,
// under a repository's root folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.LibManObject
{
  public sealed class ManagedLibraryRepository : IManagedLibraryRepository
  {
    public string Name { get; set; }
    public string RootFolder { get; set; }
    public bool Editable { get; set; } = true;
  }

  public sealed class LibraryCategory : ILibraryCategory
  {
    public Guid Id { get; set; }
    public Guid ParentCategoryId { get; set; }
    public string DefaultName { get; set; }
    public string Version { get; set; } = "1.0.0.0";
    public Dictionary<string, string> LocalizedNames { get; set; } = new Dictionary<string, string>();

    public string GetLocalizedName(CultureInfo culture, bool fallbackToDefault)
    {
      for (var c = culture; c.Name.Length > 0; c = c.Parent)
        if (LocalizedNames.TryGetValue(c.Name, out var name))
          return name;
      return fallbackToDefault ? DefaultName : null;
    }
  }

  public sealed class ManagedLibrary : IManagedLibrary2
  {
    public string Title { get; set; }
    public string Company { get; set; }
    public Version Version { get; set; }
    public string DefaultNamespace { get; set; }
    public string[] Dependencies { get; set; } = new string[0];
    public bool SystemLibrary { get; set; }
    public LibraryCategory[] Categories { get; set; } = new LibraryCategory[0];
    public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    [JsonIgnore] public string FilePath { get; private set; }

    public string DisplayName => $"{Title}, {Version} ({Company})";
    public Guid[] CategoryIds => Categories.Select(c => c.Id).ToArray();

    public static ManagedLibrary Read(string filePath)
    {
      var library = JsonSerializer.Deserialize<ManagedLibrary>(File.ReadAllText(filePath));
      if (library?.Title == null || library.Company == null || library.Version == null)
        throw new InvalidDataException($"'{filePath}' has no Title, Company and Version.");
      library.FilePath = Path.GetFullPath(filePath);
      return library;
    }

    // "Title, Version (Company)"; '*' as version takes the newest.
    public static IManagedLibrary Match(IEnumerable<ManagedLibrary> libraries, string displayName)
    {
      var m = Regex.Match(displayName ?? "", @"^\s*(.+?)\s*,\s*(\S+)\s*\((.+)\)\s*$");
      if (!m.Success)
        return null;
      return libraries
        .Where(l => l.Title.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                 && l.Company.Equals(m.Groups[3].Value, StringComparison.OrdinalIgnoreCase)
                 && (m.Groups[2].Value == "*" || l.Version.ToString() == m.Groups[2].Value))
        .OrderByDescending(l => l.Version).FirstOrDefault();
    }

    public override bool Equals(object obj) => obj is ManagedLibrary other && other.FilePath == FilePath && other.DisplayName == DisplayName;

    public override int GetHashCode() => HashCode.Combine(FilePath, DisplayName);

    public override string ToString() => DisplayName;
  }

  public sealed class ManagedLibraryManager : IManagedLibraryManager2
  {
    private readonly List<IManagedLibraryRepository> _repositories = new List<IManagedLibraryRepository>();

    public int RepositoryCount => _repositories.Count;

    public IManagedLibraryRepository[] GetAllRepositories() => _repositories.ToArray();

    public IManagedLibraryRepository InsertRepository(int index, string rootFolder, string name)
    {
      var repository = new ManagedLibraryRepository { Name = name, RootFolder = rootFolder };
      _repositories.Insert(index, repository);
      return repository;
    }

    public void MoveRepository(IManagedLibraryRepository repository, int newIndex)
    {
      _repositories.Remove(repository);
      _repositories.Insert(newIndex, repository);
    }

    public void RemoveRepository(IManagedLibraryRepository repository, bool deleteOnDisk)
    {
      _repositories.Remove(repository);
      if (deleteOnDisk && Directory.Exists(repository.RootFolder))
        Directory.Delete(repository.RootFolder, true);
    }

    public bool CheckConsistency(string rootFolder, out string[] errors)
    {
      errors = null;
      if (!Directory.Exists(rootFolder))
        return false;
      var unreadable = new List<string>();
      foreach (var file in LibraryFiles(rootFolder))
        TryRead(file, unreadable);
      errors = unreadable.ToArray();
      return errors.Length == 0;
    }

    private static ManagedLibrary TryRead(string file, List<string> errors)
    {
      try
      {
        return ManagedLibrary.Read(file);
      }
      catch (Exception e)
      {
        errors?.Add($"{file}: {e.Message}");
        return null;
      }
    }

    public IManagedLibrary InstallLibrary(IManagedLibraryRepository repository, string filePath, bool overwrite)
    {
      var library = ManagedLibrary.Read(filePath);
      var installed = GetLibrary(repository, library.DisplayName);
      if (installed != null && !overwrite)
        throw new InvalidOperationException($"'{library.DisplayName}' is already installed in '{repository.Name}'.");
      if (installed != null)
        File.Delete(GetFilePath(installed));
      var target = Path.Combine(repository.RootFolder, Path.GetFileName(filePath));
      File.Copy(filePath, target, overwrite);
      return ManagedLibrary.Read(target);
    }

    public void UninstallLibrary(IManagedLibraryRepository repository, IManagedLibrary library) => File.Delete(GetFilePath(library));

    public string GetFilePath(IManagedLibrary library) => ((ManagedLibrary)library).FilePath;

    public IManagedLibrary GetLibrary(IManagedLibraryRepository repository, string displayName) => ManagedLibrary.Match(Libraries(repository), displayName);

    public IManagedLibrary[] GetAllLibraries(IManagedLibraryRepository repository) => Libraries(repository).ToArray();

    public IManagedLibrary[] GetAllLibraries(bool excludeShadowed)
    {
      var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      return _repositories.SelectMany(Libraries).Where(l => seen.Add(l.DisplayName) || !excludeShadowed).ToArray();
    }

    public IManagedLibrary FindLibrary(string displayName, out IManagedLibraryRepository repository)
    {
      foreach (var r in _repositories)
      {
        var library = GetLibrary(r, displayName);
        if (library != null)
        {
          repository = r;
          return library;
        }
      }
      repository = null;
      return null;
    }

    public ILibraryCategory[] GetAllLibraryCategories(bool topLevelOnly) =>
      GetAllLibraries(false).Cast<ManagedLibrary>().SelectMany(l => l.Categories)
        .GroupBy(c => c.Id).Select(g => g.First())
        .Where(c => !topLevelOnly || c.ParentCategoryId == Guid.Empty).ToArray();

    public ILibraryCategory GetLibraryCategory(Guid id) => GetAllLibraryCategories(false).FirstOrDefault(c => c.Id == id);

    private static IEnumerable<string> LibraryFiles(string folder) =>
      Directory.Exists(folder) ? Directory.GetFiles(folder, "*.library", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();

    // The readable libraries of a repository; an unreadable file is only reported by CheckConsistency.
    internal static IEnumerable<ManagedLibrary> Libraries(string folder) =>
      LibraryFiles(folder).Select(f => TryRead(f, null)).Where(l => l != null);

    private static IEnumerable<ManagedLibrary> Libraries(IManagedLibraryRepository repository) => Libraries(repository.RootFolder);
  }
}
