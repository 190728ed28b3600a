/*
 * Checks a project's library manager object as scripts see it. Tests create and find it through
 * the members the driver adds to projects and applications, add, remove and look up library and
 * placeholder references, redirect placeholders, read and write library parameters, and download
 * missing libraries. The constructor installs Base and Text into repository a before each test;
 * Text depends on Base, and both declare parameters. Most tests take a fresh project through
 * NewLibMan, so every test starts with no references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using Xunit;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject.Tests
{
  public class ProjectTests : DriverTest
  {
    /// <summary>
    /// Display names of the two libraries the constructor installs.
    /// </summary>
    private const string Base = "Base, 1.0.0.0 (ACME)", Text = "Text, 2.1.0.0 (ACME)";
    private readonly IManagedLib _base;

    public ProjectTests()
    {
      var repo = Repo("a");
      // Base declares one parameter, MaxItems; Text depends on Base and declares Greeting, a
      // quoted string, and Timeout, a time literal.
      _base = Install(repo, "Base", more: ",\"Parameters\":{\"MaxItems\":\"10\"}");
      Install(repo, "Text", "2.1.0.0", ",\"Dependencies\":[\"" + Base + "\"],\"Parameters\":{\"Greeting\":\"'hello'\",\"Timeout\":\"T#5s\"}");
    }

    /// <summary>The library manager of a new project, as a script gets it from proj.get_library_manager().</summary>
    private IScriptLibManObject3 NewLibMan()
    {
      // CreateProject also gives out the project's application, which this helper does not need.
      dynamic proj = Host.CreateProject(out _);
      // The references member of the script library manager is the IScriptLibManObject3 whose
      // members the tests call.
      return (IScriptLibManObject3)proj.get_library_manager().references;
    }

    [Fact]
    public void GetLibraryManagerCreatesOneThenFindsIt()
    {
      dynamic proj = Host.CreateProject(out var application);
      dynamic app = application;
      // An application is not itself a library manager, and a new project has none until asked.
      Assert.False(app.is_libman);
      Assert.False(proj.has_library_manager);
      // The first call creates the library manager, and later calls find the same one, with the
      // same guid.
      dynamic lm = proj.get_library_manager();
      Assert.True(lm.is_libman);
      Assert.True(proj.has_library_manager);
      Assert.Equal(lm.guid, proj.get_library_manager().guid);
      // The application gets its own library manager, separate from the project's.
      Assert.False(app.has_library_manager);
      dynamic appLm = app.get_library_manager();
      Assert.True(app.has_library_manager);
      Assert.NotEqual(lm.guid, appLm.guid);
      Assert.Equal(appLm.guid, app.get_library_manager().guid);
    }

    [Fact]
    public void GetLibraryManagerNeedsAFactory()
    {
      dynamic proj = Host.CreateProject(out _);
      // With no object factories, no library manager can be created, and get_library_manager
      // throws.
      Host.Objects.Factories.Clear();
      Assert.Equal(Resources.NoLibManObjectFactoriesFound, Assert.Throws<InvalidOperationException>(() => proj.get_library_manager()).Message);
    }

    [Fact]
    public void GetLibrariesWithTheirDependenciesWhenRecursive()
    {
      var lm = NewLibMan();
      lm.add_library(Text);
      Assert.Equal(new[] { Text }, lm.get_libraries(false));
      // false gives only what was added, while true follows Text's Dependencies and adds Base
      // after it.
      Assert.Equal(new[] { Text, Base }, lm.get_libraries(true));
    }

    [Fact]
    public void AddLibraryByNameOrLibraryLoadsAQualifiedOnlyReference()
    {
      var lm = NewLibMan();
      // A * version stays in the reference name as given, while managed_library resolves to the
      // installed 2.1.0.0.
      lm.add_library("Text, * (ACME)");
      // Adding by library object names the reference by the library's display name.
      lm.add_library(_base);
      foreach (var reference in lm.references)
      {
        Assert.True(reference.is_managed);
        // Both ways give the same defaults: not hidden, symbols not published, qualified access
        // only.
        Assert.Equal((false, false, true), (reference.hide_when_referenced_as_depencency, reference.publish_symbols_in_container, reference.qualified_only));
      }
      var text = (IScriptManagedLibraryReference)lm.references["Text, * (ACME)"];
      // The namespace defaults to the library's DefaultNamespace, and the dependency from Text's
      // file appears as a reference named by its display name.
      Assert.Equal(("TEXT", Base), (text.@namespace, text.get_dependencies().Single().name));
      Assert.Equal(_base, ((IScriptManagedLibraryReference)lm.references[Base]).managed_library);
      Assert.Equal(Text, text.managed_library.displayname);
    }

    [Fact]
    public void AddPlaceholderByNameOrLibrary()
    {
      var lm = NewLibMan();
      // A placeholder takes either a display name or an installed library as its default
      // resolution.
      lm.add_placeholder("Strings", Text);
      lm.add_placeholder("Basics", _base);
      var strings = (IScriptPlaceholderReference)lm.references["Strings"];
      var basics = (IScriptPlaceholderReference)lm.references["Basics"];
      Assert.True(strings.is_placeholder);
      // With no redirection, the effective resolution is the default one, and the namespace comes
      // from the resolved Text library.
      Assert.Equal(("Strings", Text, Text, "TEXT"), (strings.placeholder_name, strings.default_resolution, strings.effective_resolution, strings.@namespace));
      Assert.Equal(("Basics", Base, Base), (basics.placeholder_name, basics.default_resolution, basics.effective_resolution));
    }

    [Fact]
    public void RemoveLibraryByNameInAnyCase()
    {
      var lm = NewLibMan();
      lm.add_library(Base);
      lm.add_library(Text);
      // Names compare without regard to case, so the upper-case name removes Base.
      lm.remove_library(Base.ToUpperInvariant());
      Assert.Equal(new[] { Text }, lm.get_libraries(false));
      // Removing a name that is no longer there throws, with that name in the message.
      Assert.Equal(string.Format(Resources.LibraryX0WasNotFound, Base), Assert.Throws<KeyNotFoundException>(() => lm.remove_library(Base)).Message);
    }

    [Fact]
    public void ReferencesByNameAndId()
    {
      var lm = NewLibMan();
      lm.add_library(Text);
      lm.add_placeholder("Basics", Base);
      // __len__ counts only the two added references, not the dependency Base that Text brings.
      Assert.Equal(2, lm.references.__len__());
      Assert.Equal(new[] { Text, "Basics" }, lm.references.Select(r => r.name));
      var text = lm.references[Text];
      // Indexing by id finds the same reference as indexing by name.
      Assert.Equal(Text, lm.references[text.id].name);
      var dependency = text.get_dependencies().Single();
      // A dependency can be reached by its id but not by its name, as the last line shows.
      Assert.Equal(Base, lm.references[dependency.id].name);
      // Base is an ordinary installed library, not a system library.
      Assert.False(dependency.system_library);
      Assert.Throws<KeyNotFoundException>(() => lm.references[Base]);
    }

    [Fact]
    public void AReferencesSettablePropertiesAreKept()
    {
      var lm = NewLibMan();
      lm.add_library(Text);
      var text = lm.references[Text];
      text.@namespace = "T";
      text.hide_when_referenced_as_depencency = true;
      text.publish_symbols_in_container = true;
      text.qualified_only = false;
      text.optional = true;
      // Each setter's value is read back unchanged.
      Assert.Equal(("T", true, true, false, true), (text.@namespace, text.hide_when_referenced_as_depencency, text.publish_symbols_in_container, text.qualified_only, text.optional));
    }

    [Fact]
    public void APlaceholderIsRedirectedAndBackAndFollowsItsDefaultResolution()
    {
      var lm = NewLibMan();
      lm.add_placeholder("Strings", Text);
      var strings = (IScriptPlaceholderReference)lm.references["Strings"];
      // Kept to check that removing the redirection restores this resolver guid.
      var resolver = strings.resolver_guid;
      Assert.Equal((false, null), (strings.is_redirected, strings.get_redirection()));
      // Redirecting to Base makes Base the effective resolution and gives a different resolver
      // guid.
      strings.set_redirection(Base);
      Assert.Equal((true, Base, Base), (strings.is_redirected, strings.get_redirection(), strings.effective_resolution));
      Assert.NotEqual(resolver, strings.resolver_guid);
      Assert.NotEqual(resolver, Guid.Empty);
      // set_redirection with no argument removes the redirection and brings back Text and the
      // first resolver guid.
      strings.set_redirection();
      Assert.Equal((false, null, Text, resolver), (strings.is_redirected, strings.get_redirection(), strings.effective_resolution, strings.resolver_guid));
      var info = strings.resolution_info;
      strings.default_resolution = "Text, 9.0.0.0 (ACME)";
      Assert.Null(strings.effective_resolution);
      Assert.NotEqual(info, strings.resolution_info);
    }

    [Fact]
    public void ParametersAreReadInAnyCaseAndWrittenAsIecOperands()
    {
      var lm = NewLibMan();
      lm.add_library(Text);
      var parameters = lm.references[Text].parameters;
      // Keys come back upper-case, as the sorted GREETING, TIMEOUT shows, while lookups ignore
      // case.
      Assert.Equal(new[] { "GREETING", "TIMEOUT" }, parameters.OrderBy(p => p));
      Assert.Equal(2, parameters.__len__());
      // Values are the IEC text from the library file: a quoted string and a time literal.
      Assert.Equal(("'hello'", "T#5s"), (parameters["greeting"], parameters["Timeout"]));
      parameters["timeout"] = "T#10s";
      // A write through one parameters object shows in the one that a new lookup of the reference
      // gives.
      Assert.Equal("T#10s", lm.references[Text].parameters["TIMEOUT"]);
      Assert.Throws<KeyNotFoundException>(() => parameters["nothing"]);
      // An unknown name throws on read, and null cannot be written.
      Assert.Throws<ArgumentNullException>(() => parameters["timeout"] = null);
    }

    [Fact]
    public void ParametersOfALibraryInstalledLaterAreLoadedWhenRead()
    {
      var lm = NewLibMan();
      lm.add_library("Later, 1.0.0.0 (ACME)");
      // Later is not installed yet, so the reference has no parameters.
      Assert.Equal(0, lm.references["Later, 1.0.0.0 (ACME)"].parameters.__len__());
      // Installed into a new repository b after the reference was added, and the next read picks
      // up its parameters.
      Install(Repo("b"), "Later", more: ",\"Parameters\":{\"Size\":\"16#FF\"}");
      Assert.Equal("16#FF", lm.references["Later, 1.0.0.0 (ACME)"].parameters["size"]);
    }

    [Fact]
    public void DownloadMissingLibrariesInstallsWhatNoRepositoryHolds()
    {
      var lm = NewLibMan();
      // LibraryFile puts Logging into the files folder without installing it; the stub download
      // manager installs from that folder, by display name, into the first repository.
      Host.Services.DownloadFolder = System.IO.Path.GetDirectoryName(LibraryFile("Logging"));
      lm.add_library("Logging, 1.0.0.0 (ACME)");
      // No repository holds Logging before the download.
      Assert.Null(Lm.find_library("Logging, 1.0.0.0 (ACME)"));
      lm.download_missing_libraries();
      // find_library gives the library and its repository, and [0] is the library now installed.
      Assert.Equal("Logging, 1.0.0.0 (ACME)", Lm.find_library("Logging, 1.0.0.0 (ACME)")[0].ToString());
    }
  }
}
