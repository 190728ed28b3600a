// Stand-in of the ElreVia host: its engine, language model, pre-compile utilities, library loader and the
// download manager, which installs libraries from a local folder instead of a download server.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManEditor;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia
{
  public sealed class HostServices : IEngine, ILanguageModelUtilities, IPreCompileUtilities6, ILibraryLoader15, ILibraryDownloadManager
  {
    /// <summary>The local folder whose *.library files the download manager installs.</summary>
    public string DownloadFolder { get; set; }

    public IProgressCallback StartLengthyOperation() => new Progress();

    public object PreCompileUtils => this;

    public void EnforcePresenceOfAllPreCompileContexts(IProgressCallback progress)
    {
      foreach (var item in ComponentModel.Singleton.Get<ObjectManager>().AllObjects.OfType<LibManObject.LibManObject>().SelectMany(l => l.Items))
        if (item.Library == null)
          item.TryLoad();
    }

    public void ResolveUnboundPlaceholdersRecursively(int handle, Guid libManGuid, ILibManItem item, IProgressCallback progress)
    {
      var objects = ComponentModel.Singleton.Get<IObjectManager>();
      var metaObject = objects.GetObjectToModify(handle, libManGuid);
      foreach (var placeholder in ((LibManObject.LibManObject)metaObject.Object).AllItems.OfType<PlaceholderLibManItem>().Where(p => p.Library == null).ToList())
        placeholder.TryLoad();
      objects.SetObject(metaObject, true, null);
    }

    public void Download(ILibraryDownloadItem[] items, IProgressCallback progress)
    {
      var libraries = ComponentModel.Singleton.Get<IManagedLibraryManager2>();
      var available = ManagedLibraryManager.Libraries(DownloadFolder).ToList();
      foreach (var item in items)
      {
        var library = ManagedLibrary.Match(available, item.DisplayName) ?? throw new InvalidOperationException($"'{item.DisplayName}' is not in the download folder '{DownloadFolder}'.");
        libraries.InstallLibrary(libraries.GetAllRepositories()[0], libraries.GetFilePath(library), false);
      }
    }

    private sealed class Progress : IProgressCallback
    {
      public void NextTask(string stTask, int nItemsTotal, string stItemsUnit) { }
      public void TaskProgress(string stItem) { }
      public void TaskProgress(string stItem, int nItemsCompletedIncrement) { }
      public void Finish() { }
      public bool Abortable { get; set; }
      public bool Aborting => false;
    }
  }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
  /// <summary>Scans and parses one IEC operand: an identifier, a number, TRUE/FALSE, a string, a typed or a time literal.</summary>
  public sealed class LanguageModelManager : ILanguageModelManager
  {
    private static readonly Regex Operand = new Regex(
      @"^(?:[A-Za-z_]\w*#)?(?:'(?:[^'$]|\$.)*'|""(?:[^""$]|\$.)*""|[+-]?\d+#[0-9A-Fa-f_]+|[+-]?\d[\d_]*(?:\.\d[\d_]*)?(?:[eE][+-]?\d+)?"
      + @"|(?:\d+(?:\.\d+)?(?:ms|us|ns|d|h|m|s)_?)+|[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*)$", RegexOptions.IgnoreCase);

    public IScanner CreateScanner(string text, bool verbatim, bool includeComments, bool includeWhitespace, bool allowPragmas) => new Scanner(text.Trim());

    public IParser CreateParser(IScanner scanner) => (Scanner)scanner;

    private sealed record Scanner(string Text) : IScanner, IParser
    {
      public IExpression ParseOperand() =>
        Operand.IsMatch(Text) ? new Expression(Text) : throw new FormatException($"'{Text}' is not a single IEC operand.");
    }

    private sealed record Expression(string Text) : IExpression
    {
      public override string ToString() => Text;
    }
  }
}
