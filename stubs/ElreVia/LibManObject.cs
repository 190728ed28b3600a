// Stand-in of the ElreVia host: its library manager object and the library references it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManEditor;

namespace PELTELOR.ElreVia.LibManObject
{
  /// <summary>The parameter values of a library reference by upper-case name; an unknown name gives null.</summary>
  public sealed class LibraryParameterValues : Dictionary<string, IExpression>
  {
    public new IExpression this[string name]
    {
      get => TryGetValue(name, out var value) ? value : null;
      set => base[name] = value;
    }
  }

  public sealed record LibraryDownloadItem(string DisplayName) : ILibraryDownloadItem;

  public sealed class LibManObject : ILibManObject5, ILibManObjectSupportsLibraryDownload, IPlaceholderRedirection
  {
    private readonly List<LibManItem> _items = new List<LibManItem>();
    private readonly Dictionary<string, string> _redirections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private long _lastId;

    internal long NewId(long id) => id < 0 ? ++_lastId : id;

    internal IEnumerable<LibManItem> Items => _items;

    internal IEnumerable<LibManItem> AllItems => _items.SelectMany(i => i.WithDependencies());

    public ILibManItem this[int index] => _items[index];

    public ILibManItem[] GetAllLibraries(bool recursive) =>
      recursive ? AllItems.DistinctBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToArray() : _items.ToArray();

    public ILibManItem Find(long id) => AllItems.FirstOrDefault(i => i.Id == id);

    public int Add(ILibManItem item)
    {
      _items.Add((LibManItem)item);
      return _items.Count - 1;
    }

    public void Remove(ILibManItem item) => _items.Remove((LibManItem)item);

    public ILibManItem CreateManagedLibManItem(IManagedLibrary library) => new ManagedLibManItem(this, NewId(-1), library.DisplayName, library);

    public ILibManItem CreateManagedLibManItem(string displayName, long id) => new ManagedLibManItem(this, NewId(id), displayName, null);

    public ILibManItem CreatePlaceholderLibManItem(string placeholderName, string defaultResolution, long id) =>
      new PlaceholderLibManItem(this, NewId(id), placeholderName, defaultResolution);

    public IPlaceholderRedirection PlaceholderRedirection => this;

    public string GetRedirectedPlaceholderResolution(string placeholderName) => _redirections.GetValueOrDefault(placeholderName);

    public void SetRedirectedPlaceholderResolution(string placeholderName, string resolution)
    {
      if (string.IsNullOrEmpty(resolution))
        _redirections.Remove(placeholderName);
      else
        _redirections[placeholderName] = resolution;
      foreach (var placeholder in AllItems.OfType<PlaceholderLibManItem>().Where(p => p.Name.Equals(placeholderName, StringComparison.OrdinalIgnoreCase)).ToList())
        placeholder.Rebind();
    }

    public bool LibraryDownloadSupported => true;

    public ILibraryDownloadItem[] CollectUnavailableLibraries() =>
      AllItems.Where(i => i.Resolve() == null).Select(i => new LibraryDownloadItem(i.Reference)).Distinct().ToArray();
  }

  public abstract class LibManItem : ILibManItem5, IExtendedLibManItemAttributes5
  {
    protected readonly LibManObject Owner;
    private readonly LibraryParameterValues _parameters = new LibraryParameterValues();
    private LibManItem[] _dependencies = new LibManItem[0];

    protected LibManItem(LibManObject owner, long id, string name)
    {
      Owner = owner;
      Id = id;
      Name = name;
    }

    public long Id { get; }
    public string Name { get; }
    public string Namespace { get; set; }
    public bool HideWhenReferencedAsDependency { get; set; }
    public bool PublishSymbolsInContainer { get; set; }
    public bool QualifiedOnly { get; set; }
    public bool Optional { get; set; }

    /// <summary>The library this reference is bound to; null until it is loaded.</summary>
    public IManagedLibrary Library { get; private set; }

    public bool SystemLibrary => (Library as ManagedLibrary)?.SystemLibrary ?? false;

    public ILibManItem[] GetDependencies() => _dependencies;

    public LibraryParameterValues GetParameterValues() => _parameters;

    internal IEnumerable<LibManItem> WithDependencies() => _dependencies.SelectMany(d => d.WithDependencies()).Prepend(this);

    /// <summary>The display name of the library that this reference asks for.</summary>
    internal abstract string Reference { get; }

    internal virtual IManagedLibrary Resolve() => ComponentModel.Singleton.Get<IManagedLibraryManager2>().FindLibrary(Reference, out _);

    public void Load()
    {
      var library = Resolve() ?? throw new InvalidOperationException($"No repository holds the library '{Reference}'.");
      var languageModel = ComponentModel.Singleton.Get<ILanguageModelManager>();
      _parameters.Clear();
      foreach (var parameter in ((ManagedLibrary)library).Parameters)
        _parameters[parameter.Key.ToUpperInvariant()] = languageModel.CreateParser(languageModel.CreateScanner(parameter.Value, false, false, false, false)).ParseOperand();
      _dependencies = library.Dependencies.Select(d => new ManagedLibManItem(Owner, Owner.NewId(-1), d, null)).ToArray();
      foreach (var dependency in _dependencies)
        dependency.TryLoad();
      Namespace ??= library.DefaultNamespace;
      Library = library;
    }

    public bool TryLoad()
    {
      try
      {
        Load();
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    internal void Rebind()
    {
      Library = null;
      TryLoad();
    }
  }

  public sealed class ManagedLibManItem : LibManItem, IManagedLibManItem
  {
    private readonly IManagedLibrary _library;

    public ManagedLibManItem(LibManObject owner, long id, string displayName, IManagedLibrary library) : base(owner, id, displayName)
    {
      _library = library;
    }

    public IManagedLibrary ManagedLibrary => Library ?? _library;

    internal override string Reference => Name;

    internal override IManagedLibrary Resolve() => _library ?? base.Resolve();
  }

  public sealed class PlaceholderLibManItem : LibManItem, IPlaceholderLibManItem4
  {
    private static readonly Guid DefaultResolver = new Guid("6b0f4a5e-1d7c-4c3e-9a51-2f8e0c7d4b10");
    private static readonly Guid RedirectionResolver = new Guid("c2d9e8a1-7f34-4b6a-8e0d-5a1b3c9f2e47");
    private string _defaultResolution;

    public PlaceholderLibManItem(LibManObject owner, long id, string placeholderName, string defaultResolution) : base(owner, id, placeholderName)
    {
      _defaultResolution = defaultResolution;
    }

    public string PlaceholderName => Name;

    public string DefaultResolution
    {
      get => _defaultResolution;
      set
      {
        _defaultResolution = value;
        Rebind();
      }
    }

    public bool RedirectedResolution => Owner.GetRedirectedPlaceholderResolution(Name) != null;

    internal override string Reference => Owner.GetRedirectedPlaceholderResolution(Name) ?? DefaultResolution;

    public IManagedLibrary EffectiveResolution => Library;

    public Guid ResolverGuid => Library == null ? Guid.Empty : RedirectedResolution ? RedirectionResolver : DefaultResolver;

    public string ResolutionInfo =>
      Library == null ? $"Unresolved: no repository holds '{Reference}'."
      : RedirectedResolution ? $"Resolved by redirection to '{Library.DisplayName}'."
      : $"Resolved by default resolution to '{Library.DisplayName}'.";
  }
}
