/*
 * Checks the library manager the driver exposes to scripts: adding, moving, removing and updating
 * repositories, installing and finding libraries across repositories, the properties of a library
 * and of its categories, and the driver's Wrap and Unwrap of these objects. Each test starts from
 * an empty host and builds its repositories and library files under DriverTest's temporary root,
 * so expected paths are derived from Root. Error cases compare exception messages with the
 * driver's Resources strings, formatted with the same arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using IronPython.Runtime;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using Xunit;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject.Tests
{
  public class LibManagerTests : DriverTest
  {
    /// <summary>
    /// Ids of the two categories in Categories; the Child category names Parent as its
    /// ParentCategoryId.
    /// </summary>
    private const string Parent = "0d6a1f3c-3b8e-4f52-9b0e-1c2d3e4f5a60", Child = "7e1b2c3d-4f50-4a6b-8c7d-9e0f1a2b3c4d";
    private const string Categories = ",\"Categories\":[{\"Id\":\"" + Parent + "\",\"DefaultName\":\"Utilities\"},{\"Id\":\"" + Child
      + "\",\"DefaultName\":\"Text\",\"Version\":\"1.2.0.0\",\"ParentCategoryId\":\"" + Parent + "\",\"LocalizedNames\":{\"de\":\"Texte\"}}]";

    [Fact]
    public void DriverLoadGivesScriptsTheLibraryManager()
    {
      // The script reads the driver's global, so a repository must exist for index 0.
      Repo("a");
      Assert.Equal("a", Run("name = librarymanager.repositories[0].name", "name"));
    }

    [Fact]
    public void RepositoriesAreATupleOfTheHostsRepositories()
    {
      var a = Repo("a");
      // Lm.repositories is an IronPython tuple, and Assert.Single shows that a is the host's only
      // repository.
      var repository = (ILibRepository)Assert.Single(Assert.IsType<PythonTuple>(Lm.repositories));
      Assert.Equal(a, repository);
      // A repository made by insert_repository reports editable as true, and root_folder is the
      // full path that Folder returned.
      Assert.Equal(("a", Path.Combine(Root, "a"), true), (repository.name, repository.root_folder, repository.editable));
      Assert.Equal($"LibRepository(a, {Path.Combine(Root, "a")})", repository.ToString());
    }

    [Fact]
    public void InsertRepositoryAppendsAtMinusOneElseInsertsAtTheIndex()
    {
      var a = Repo("a");
      var b = Repo("b");
      // Index 0 puts c before a, while Repo's -1 appended a and b, so a, b becomes c, a, b.
      var c = Lm.insert_repository(Folder("c"), "c", 0);
      Assert.Equal(new object[] { c, a, b }, Lm.repositories);
    }

    [Fact]
    public void InsertRepositoryRefusesABadNameOrFolder()
    {
      var a = Repo("a");
      var missing = Path.Combine(Root, "missing");
      // A name of only whitespace counts as missing and is reported with ParamName "name".
      Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => Lm.insert_repository(Folder("b"), " ", -1)).ParamName);
      // Each of the following calls breaks exactly one rule: a relative path, a folder that does
      // not exist, the folder of a, and the name A, which clashes with a regardless of case.
      Assert.Equal(string.Format(Resources.PathIsNotAbsolute, "b"), Assert.Throws<ArgumentException>(() => Lm.insert_repository("b", "b", -1)).Message);
      Assert.Equal(string.Format(Resources.PathIsNoDirectory, missing), Assert.Throws<ArgumentException>(() => Lm.insert_repository(missing, "b", -1)).Message);
      Assert.Equal(string.Format(Resources.RepositoryLocationAlreadyExists, a.root_folder), Assert.Throws<ArgumentException>(() => Lm.insert_repository(a.root_folder, "b", -1)).Message);
      Assert.Equal(string.Format(Resources.RepositoryNameAlreadyExists, "a"), Assert.Throws<ArgumentException>(() => Lm.insert_repository(Folder("b"), "A", -1)).Message);
      // None of the refused calls left a repository behind.
      Assert.Single(Lm.repositories);
    }

    [Fact]
    public void MoveRepositoryPutsItAtTheIndex()
    {
      var a = Repo("a");
      var b = Repo("b");
      var c = Repo("c");
      // The index is the position in the resulting list, so a moves from 0 to 2, past b and c.
      Lm.move_repository(a, 2);
      Assert.Equal(new object[] { b, c, a }, Lm.repositories);
    }

    [Fact]
    public void RemoveRepositoryDeletesItsFolderWhenAsked()
    {
      var a = Repo("a");
      var b = Repo("b");
      // The flag only decides whether the folder goes too; both repositories leave the list either
      // way.
      Lm.remove_repository(a, false);
      Lm.remove_repository(b, true);
      Assert.Empty(Lm.repositories);
      Assert.True(Directory.Exists(a.root_folder));
      Assert.False(Directory.Exists(b.root_folder));
    }

    [Fact]
    public void UpdateRepositoryRenamesAndMovesWithItsLibraries()
    {
      var repo = Repo("a");
      Install(repo, "Base");
      // Name and location change in one call, and Base is still listed afterwards, so the
      // installed library goes along to folder b.
      Lm.update_repository(repo, "renamed", Folder("b"), true);
      Assert.Equal(("renamed", Path.Combine(Root, "b")), (repo.name, repo.root_folder));
      // A library's ToString is its display name: title, version and company.
      Assert.Equal("Base, 1.0.0.0 (ACME)", Assert.Single(Lm.get_all_libraries(repo)).ToString());
    }

    [Fact]
    public void UpdateRepositoryWarnsOfALibraryThatFailsToInstall()
    {
      var repo = Repo("a");
      // Before the repository moves there, folder b already holds a copy of Base's file under
      // another file name.
      File.Copy(Lm.get_file_path(Install(repo, "Base")), Path.Combine(Folder("b"), "Base.library"));
      var output = new StringWriter();
      var console = Console.Out;
      // The stub executor writes script messages to Console.Out, so a StringWriter takes its place
      // to catch the warning.
      Console.SetOut(output);
      try
      {
        // A null name keeps the name a, and only the location changes.
        Lm.update_repository(repo, null, Path.Combine(Root, "b"), true);
      }
      finally
      {
        // Restoring in finally means an update that throws cannot leave later output redirected.
        Console.SetOut(console);
      }
      // The stub prints the severity, a colon, then the message, so the warning starts with
      // "Warning: " and names the library in quotes.
      Assert.StartsWith("Warning: " + string.Format(Resources.ExceptionInstallingLibrary, "'Base, 1.0.0.0 (ACME)'"), output.ToString());
      // The failed install is only a warning, and the repository still moves to b.
      Assert.Equal(Path.Combine(Root, "b"), repo.root_folder);
    }

    [Fact]
    public void UpdateRepositoryRefusesWithoutNameAndLocationOrAnInconsistentFolder()
    {
      var repo = Repo("a");
      var broken = Path.Combine(Folder("broken"), "x.library");
      // A file holding only an opening brace is not valid JSON, so its folder fails the
      // consistency check.
      File.WriteAllText(broken, "{");
      // An empty name and a null location both count as not given.
      Assert.Equal(Resources.NameOrLocationMustBeGiven, Assert.Throws<ArgumentException>(() => Lm.update_repository(repo, "", null, false)).Message);
      // A folder that does not exist fails the check with the message that has no details.
      Assert.Equal(Resources.NewLocationConsistencyCheckFailed,
        Assert.Throws<InvalidOperationException>(() => Lm.update_repository(repo, null, Path.Combine(Root, "missing"), false)).Message);
      // Split keeps the resource text before the {0} placeholder, so this checks that the details
      // begin with the broken file's path.
      Assert.StartsWith(Resources.NewLocationConsistencyCheckFailedWithDetails.Split("{0}")[0] + broken,
        Assert.Throws<InvalidOperationException>(() => Lm.update_repository(repo, "b", Path.GetDirectoryName(broken), false)).Message);
      // None of the refused updates changed the repository's folder.
      Assert.Equal(Path.Combine(Root, "a"), repo.root_folder);
    }

    [Fact]
    public void InstallAndUninstallLibrary()
    {
      var repo = Repo("a");
      var lib = Install(repo, "Base");
      // Installing copies the file into the repository as title-version.library, here
      // Base-1.0.0.0.library.
      Assert.Equal(Path.Combine(repo.root_folder, "Base-1.0.0.0.library"), Lm.get_file_path(lib));
      Assert.Equal(lib, Assert.Single(Lm.get_all_libraries(repo)));
      Lm.uninstall_library(repo, lib);
      Assert.Empty(Lm.get_all_libraries(repo));
    }

    [Fact]
    public void GetAndFindLibraries()
    {
      var first = Repo("a");
      var second = Repo("b");
      var old = Install(second, "Base");
      var newer = Install(second, "Base", "2.0.0.0");
      // shadowing has the same display name as old but sits in the first repository, a.
      var shadowing = Install(first, "Base");
      Assert.Equal(newer, Lm.get_library("Base, * (ACME)", second));
      Assert.Null(Lm.get_library("Base, 3.0.0.0 (ACME)", second));
      Assert.Equal(new object[] { old, newer }, Lm.get_all_libraries(second));
      // With false, every library is listed with the repositories in order, so a's Base comes
      // before b's two.
      Assert.Equal(new object[] { shadowing, old, newer }, Lm.get_all_libraries(false));
      // With true, old is dropped because the earlier repository a has the same display name, and
      // newer stays because nothing shadows it.
      Assert.Equal(new object[] { shadowing, newer }, Lm.get_all_libraries(true));
      Assert.Equal(new object[] { shadowing, first }, Lm.find_library("Base, 1.0.0.0 (ACME)"));
      Assert.Null(Lm.find_library("Other, 1.0.0.0 (ACME)"));
    }

    [Fact]
    public void ALibraryShowsItsProperties()
    {
      var repo = Repo("a");
      var lib = Install(repo, "Text", "2.1.0.0", ",\"Dependencies\":[\"Base, 1.0.0.0 (ACME)\"]");
      // Display name, company, title and default namespace come from the JSON that LibraryFile
      // wrote, and the version string is parsed into a Version.
      Assert.Equal(("Text, 2.1.0.0 (ACME)", "ACME", "Text", new Version(2, 1, 0, 0), "TEXT"), (lib.displayname, lib.company, lib.title, lib.version, lib.default_namespace));
      // Dependencies stay display-name strings; Base is not installed in this test, yet it is
      // listed.
      Assert.Equal(new object[] { "Base, 1.0.0.0 (ACME)" }, lib.dependencies);
      Assert.Empty(lib.categories);
      Assert.Equal("Text, 2.1.0.0 (ACME)", lib.ToString());
      // A library equals the one get_library finds again by its display name.
      Assert.Equal(lib, Lm.get_library("Text, 2.1.0.0 (ACME)", repo));
      Assert.NotEqual(lib, Install(repo, "Base"));
    }

    [Fact]
    public void CategoriesAreThoseOfTheInstalledLibraries()
    {
      var repo = Repo("a");
      // With no library installed there are no categories at all.
      Assert.Empty(Lm.categories);
      Assert.Empty(Lm.top_level_categories);
      var lib = Install(repo, "Text", more: Categories);
      var child = (ILibCategory)lib.categories[1];
      // Only Utilities, which has no ParentCategoryId, is top-level.
      var parent = (ILibCategory)Assert.Single(Lm.top_level_categories);
      // Lm.categories gathers the categories of installed libraries and lists Utilities before
      // Text, even though Text sorts first by CompareTo.
      Assert.Equal(new object[] { parent, child }, Lm.categories);
      Assert.Equal(parent, child.parent);
      Assert.Null(parent.parent);
      Assert.Equal(child, Lm.get_category(new Guid(Child)));
      Assert.Equal((new Guid(Child), "Text", new Version(1, 2, 0, 0)), (child.guid, child.default_name, child.version));
      // ToString joins the default name and version with a comma and no space.
      Assert.Equal("LibCategory(Text,1.2.0.0)", child.ToString());
      var culture = CultureInfo.CurrentUICulture;
      // name and localized_name follow CurrentUICulture: the invariant culture finds no localized
      // name, so localized_name is empty and name falls back to DefaultName.
      CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
      Assert.Equal(("Text", ""), (child.name, child.localized_name));
      // de-DE finds the entry for de, so both give Texte.
      CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
      Assert.Equal(("Texte", "Texte"), (child.name, child.localized_name));
      // Restores the culture the test started with.
      CultureInfo.CurrentUICulture = culture;
    }

    [Fact]
    public void CategoriesAreOrderedByNameThenVersionThenGuid()
    {
      var lib = Install(Repo("a"), "Text", more: Categories);
      var utilities = (ILibCategory)lib.categories[0];
      var text = (ILibCategory)lib.categories[1];
      // Text sorts before Utilities by name alone, so version and id do not come into it.
      Assert.True(text.CompareTo(utilities) < 0);
      // The same category found again by its guid compares equal.
      Assert.Equal(0, text.CompareTo(Lm.get_category(text.guid)));
      // Any category sorts after null.
      Assert.Equal(1, text.CompareTo(null));
    }

    [Fact]
    public void OtherDriversWrapAndUnwrap()
    {
      // A second driver instance, not the one DriverTest loaded, still round-trips the objects the
      // loaded one made.
      var driver = new ScriptDriverLibManObject();
      var repo = Repo("a");
      var lib = Install(repo, "Text", more: Categories);
      var category = (ILibCategory)lib.categories[0];
      // Unwrap gives the host object behind a script object, and Wrap gives back a script object
      // equal to the first.
      Assert.Equal(repo, driver.Wrap(driver.Unwrap(repo)));
      Assert.Equal(lib, driver.Wrap(driver.Unwrap(lib)));
      Assert.Equal(category, driver.Wrap(driver.Unwrap(category)));
    }

    [Fact]
    public void UnwrapRefusesNoneAndForeignImplementations()
    {
      var driver = new ScriptDriverLibManObject();
      // The casts pick the Unwrap overload for each interface.
      Assert.Throws<ArgumentNullException>(() => driver.Unwrap((IManagedLib)null));
      Assert.Throws<ArgumentNullException>(() => driver.Unwrap((ILibRepository)null));
      Assert.Throws<ArgumentNullException>(() => driver.Unwrap((ILibCategory)null));
      // Foreign implements the interface through DispatchProxy, so Unwrap meets an object of a
      // class that is not the driver's.
      Assert.Equal(Resources.Invalid_Implementation, Assert.Throws<ArgumentException>(() => driver.Unwrap(DispatchProxy.Create<IManagedLib, Foreign>())).Message);
      Assert.Equal(Resources.Invalid_Implementation, Assert.Throws<ArgumentException>(() => driver.Unwrap(DispatchProxy.Create<ILibRepository, Foreign>())).Message);
      Assert.Equal(Resources.Invalid_Implementation, Assert.Throws<ArgumentException>(() => driver.Unwrap(DispatchProxy.Create<ILibCategory, Foreign>())).Message);
    }
  }
}
