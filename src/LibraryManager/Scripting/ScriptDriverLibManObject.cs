/*
 * Exposes the managed library system to scripts. When the driver loads, it registers a LibManager
 * under the name "librarymanager". LibManager unwraps script arguments, forwards each call to
 * APEnvironment.ManagedLibraryMgr, and wraps the results back into ManagedLib, LibCategory and
 * LibRepository objects. Collections come back as tuples built through the script engine. Unwrap
 * accepts only this file's wrapper classes, so any object a script passes back must have been
 * created here. LibManObjectExtender separately attaches library-manager extensions to script
 * objects and script projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;





using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    /// <summary>
    /// Script driver that publishes the library manager to an executor and lets other components
    /// convert between script wrappers and the underlying library, category and repository objects.
    /// </summary>
    [TypeGuid("{3FB5DF2F-3B55-48fd-A11E-A62E3387F0A3}")]
    public class ScriptDriverLibManObject : IScriptDriver, IScriptDriverLibManObject
    {
        /// <summary>
        /// A new LibManager is created for each executor, and it keeps that executor for building
        /// tuples and posting warnings.
        /// </summary>
        public void OnDriverLoad(IScriptExecutor executor)
        {
            // Scripts reach the manager through the name "librarymanager".
            executor.ProvideObjectForScript("librarymanager", new LibManager(executor));
        }

        /// <summary>
        /// Every Wrap overload creates a fresh wrapper, so two wraps of the same object are
        /// different references, but they still compare equal through Equals.
        /// </summary>
        public ILibCategory Wrap(ILibraryCategory category)
        {
            return LibCategory.Wrap(category);
        }

        public ILibRepository Wrap(IManagedLibraryRepository repository)
        {
            return LibRepository.Wrap(repository);
        }

        public IManagedLib Wrap(IManagedLibrary library)
        {
            return ManagedLib.Wrap(library);
        }

        /// <summary>
        /// Every Unwrap overload throws ArgumentNullException on null and ArgumentException when
        /// the argument is not this file's wrapper class.
        /// </summary>
        public ILibraryCategory Unwrap(ILibCategory scriptCategory)
        {
            return LibCategory.Unwrap(scriptCategory);
        }

        public IManagedLibrary Unwrap(IManagedLib scriptLibrary)
        {
            return ManagedLib.Unwrap(scriptLibrary);
        }

        public IManagedLibraryRepository Unwrap(ILibRepository scriptRepository)
        {
            return LibRepository.Unwrap(scriptRepository);
        }

    }
    
    /// <summary>
    /// Adds library-manager extensions to script objects and script projects.
    /// </summary>
    [TypeGuid("{5FC2C20A-D17B-4145-BDA2-72AC16BA65AC}")]
    public class LibManObjectExtender : IObjectExtender
    {

        /// <summary>
        /// For a script object, this yields exactly one library-manager marker: either a
        /// ScriptLibManObject or the shared NoLibManObject. It yields a container as well when the
        /// object is an application object. A script project gets only a container. The two type
        /// tests are independent, so one base object may receive extensions from both.
        /// </summary>
        public IEnumerable<object> GetExtensions<T>(IExtendedObject<T> extendedObject) where T : IBaseObject<T>
        {
            if (extendedObject.BaseObject is IScriptObject scriptObject)
            {
                // The meta object stub is looked up only to test its ObjectType against the
                // library-manager and application interfaces.
                var metaobject = APEnvironment.ObjectMgr.GetMetaObjectStub(scriptObject.handle, scriptObject.guid);

                // We always provide some object for the object so that the scripting doc can show consistent documentation that is independent
                // of the actually used libmanobject
                if (typeof(ILibManObject).IsAssignableFrom(metaobject.ObjectType))
                {
                    yield return new ScriptLibManObject(scriptObject);
                }
                else
                {
                    yield return NoLibManObject.SINGLETON;
                }


                // In addition to the object we also provide a container that allows to create new library objects although their parent object
                // might not even have a libmananobject
                if (typeof(IApplicationObject).IsAssignableFrom(metaobject.ObjectType))
                {
                    yield return new LibManObjectContainer(scriptObject);
                }

            }

            // This test is independent of the script-object branch above, so it applies whether or
            // not that branch ran.
            if (extendedObject.BaseObject is IScriptProject scriptProject)
            {
                yield return new LibManObjectContainer(scriptProject);
            }

        }
        /// <summary>
        /// These are the two base types GetExtensions checks for; no other base object produces
        /// extensions.
        /// </summary>
        public IEnumerable<Type> ExtendableTypes
        {
            get
            {
                yield return typeof(IScriptObject);
                yield return typeof(IScriptProject);
            }
        }

    }


    /// <summary>
    /// Marker returned for script objects without a library manager object, so scripts can test
    /// is_libman instead of getting no extension at all.
    /// </summary>
    internal class NoLibManObject : IScriptLibManObjectMarker
    {
        public bool is_libman => false;

        /// <summary>
        /// The class holds no state, so one shared instance serves every such object.
        /// </summary>
        internal static readonly NoLibManObject SINGLETON = new NoLibManObject();

    }

    /// <summary>
    /// Script-facing library manager. Each member forwards to APEnvironment.ManagedLibraryMgr and
    /// converts arguments and results between wrappers and underlying objects.
    /// </summary>
    internal sealed class LibManager : ILibManager
    {
        /// <summary>
        /// Needed to build tuples through its engine and to report warnings from update_repository.
        /// </summary>
        private readonly IScriptExecutor _executor;

        internal LibManager(IScriptExecutor executor)
        {
            _executor = executor;
        }

        public IList<Object> repositories
        {
            get
            {
                // Each read queries all repositories again and wraps them into a new array, so the
                // returned tuple is a snapshot taken at that moment.
                var tuple = Array.ConvertAll(APEnvironment.ManagedLibraryMgr.GetAllRepositories(), LibRepository.Wrap);
                return _executor.Engine.CreatePythonTuple(tuple);
            }
        }

        /// <summary>
        /// Checks run in this order: the name must be non-blank, then rootfolder must be absolute,
        /// then the directory must exist, then folder and name must be unique. A whitespace-only
        /// name counts as missing and raises ArgumentNullException. An index of -1 appends the
        /// repository at the end.
        /// </summary>
        public ILibRepository insert_repository(String rootfolder, String name, Int32 index)
        {
            if (name == null || name.Trim().Length == 0)
            {
                throw new ArgumentNullException("name");
            }
            // A relative path such as "libs" is rejected here before the disk is touched.
            if (!System.IO.Path.IsPathRooted(rootfolder))
            {
                throw new ArgumentException(string.Format(Resources.PathIsNotAbsolute, rootfolder));
            }
            if (!System.IO.Directory.Exists(rootfolder))
            {
                throw new ArgumentException( string.Format(Resources.PathIsNoDirectory, rootfolder));
            }
            foreach (IManagedLibraryRepository r in APEnvironment.ManagedLibraryMgr.GetAllRepositories())
            {
                // The check is a whole-string comparison that ignores case. So "C:\Libs" matches
                // "c:\libs", but "C:\Libs\" does not.
                if (rootfolder.Equals(r.RootFolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new ArgumentException(string.Format(Resources.RepositoryLocationAlreadyExists, r.RootFolder));
                }
                if (name.Equals(r.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new ArgumentException(string.Format(Resources.RepositoryNameAlreadyExists, r.Name));
                }
            }
            // Example: with 3 repositories registered, -1 becomes 3 and the new repository goes
            // last. Any other index is passed to InsertRepository unchanged.
            if (index == -1)
            {
                index = APEnvironment.ManagedLibraryMgr.RepositoryCount;
            }

            return new LibRepository(APEnvironment.ManagedLibraryMgr.InsertRepository(index, rootfolder, name));
        }

        /// <summary>
        /// The target index is forwarded unchecked. Unwrap rejects a null repository or a foreign
        /// implementation.
        /// </summary>
        public void move_repository(ILibRepository repository, Int32 iNewIndex)
        {
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);

            APEnvironment.ManagedLibraryMgr.MoveRepository(repo, iNewIndex);

        }

        /// <summary>
        /// bDeleteOnDisk is handed straight to RemoveRepository.
        /// </summary>
        public void remove_repository(ILibRepository repository, Boolean bDeleteOnDisk)
        {

            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);

            APEnvironment.ManagedLibraryMgr.RemoveRepository(repo, bDeleteOnDisk);

        }

        /// <summary>
        /// Renames and/or relocates a repository. When copyLibraries is true, it then reinstalls
        /// the libraries that were in the repository before the change.
        /// </summary>
        public void update_repository(ILibRepository repository, String newName, String newLocation, Boolean copyLibraries)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);

            // An empty string counts as not given, the same as null, so at least one of the two
            // must be non-empty.
            if (String.IsNullOrEmpty(newName) && String.IsNullOrEmpty(newLocation))
            {
                throw new ArgumentException(Resources.NameOrLocationMustBeGiven);
            }

            String[]? libPaths = null;
            // File paths are read before Name and RootFolder change, so they describe the
            // repository as it was. If the repository has no libraries, libPaths stays null and
            // the reinstall loop is skipped.
            if (copyLibraries)
            {
                IManagedLibrary[] libs = APEnvironment.ManagedLibraryMgr.GetAllLibraries(repo);
                if (libs != null && libs.Length > 0)
                {
                    libPaths = new String[libs.Length];
                    for (Int32 i = 0; i < libs.Length; ++i)
                    {
                        libPaths[i] = APEnvironment.ManagedLibraryMgr.GetFilePath(libs[i]);
                    }
                }
            }
            // The name is applied before the location is checked, so a failed consistency check
            // still leaves the new name in place.
            if (!String.IsNullOrEmpty(newName))
            {
                repo.Name = newName;
            }
            if (!String.IsNullOrEmpty(newLocation))
            {
                String[] errors;
                // When the check fails, the error list is joined with newlines into the message if
                // it was supplied. Otherwise a generic message is used. Either way RootFolder
                // stays unchanged.
                if (!APEnvironment.ManagedLibraryMgr.CheckConsistency(newLocation, out errors))
                {
                    if (errors != null)
                    {
                        throw new InvalidOperationException(string.Format( Resources.NewLocationConsistencyCheckFailedWithDetails, 
                            string.Join(Environment.NewLine, errors)));
                    }
                    throw new InvalidOperationException(Resources.NewLocationConsistencyCheckFailed);
                }
                repo.RootFolder = newLocation;
            }
            // Each previously collected library is installed into the repository with overwrite
            // off.
            if (libPaths != null)
            {
                foreach (String libPath in libPaths)
                {
                    try
                    {
                        APEnvironment.ManagedLibraryMgr.InstallLibrary(repo, libPath, false);
                    }
                    catch (Exception e)
                    {
                        // A failure is turned into a warning script message and the loop goes on,
                        // so one bad library does not stop the others from being installed.
                        _executor.AddScriptMessage(  Core.Messages.Severity.Warning,
                            String.Format(Resources.ExceptionInstallingLibrary, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Unwrap rejects null or foreign wrappers before the path is asked for.
        /// </summary>
        public String get_file_path(IManagedLib library)
        {
            IManagedLibrary lib = ManagedLib.Unwrap(library);

            return APEnvironment.ManagedLibraryMgr.GetFilePath(lib);
        }

        public IList<Object> categories
        {
            get
            {
                // With false, every category is fetched, while top_level_categories passes true.
                // Both return an empty tuple when the result is null or empty.
                ILibraryCategory[] categories = APEnvironment.ManagedLibraryMgr.GetAllLibraryCategories(false);

                if (categories == null || categories.Length == 0)
                {
                    return _executor.Engine.CreatePythonTuple();
                }

                // Wrapping gives each category a new LibCategory, which compares equal to other
                // wrappers by guid.
                Object[] tuple = Array.ConvertAll(categories, LibCategory.Wrap);
                return _executor.Engine.CreatePythonTuple(tuple);
            }
        }

        public IList<Object> top_level_categories
        {
            get
            {
                ILibraryCategory[] categories = APEnvironment.ManagedLibraryMgr.GetAllLibraryCategories(true);

                if (categories == null || categories.Length == 0)
                {
                    return _executor.Engine.CreatePythonTuple();
                }

                Object[] tuple = Array.ConvertAll(categories, LibCategory.Wrap);
                return _executor.Engine.CreatePythonTuple(tuple);
            }
        }

        /// <summary>
        /// Wraps whatever category the manager returns for the guid, without checking it first.
        /// </summary>
        public ILibCategory get_category(Guid guid)
        {
            return new LibCategory(APEnvironment.ManagedLibraryMgr.GetLibraryCategory(guid));
        }

        /// <summary>
        /// The overwrite flag is passed through to the manager, and the installed library comes
        /// back wrapped.
        /// </summary>
        public IManagedLib install_library(String filepath, ILibRepository repository, Boolean overwrite)
        {
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);

            return new ManagedLib(APEnvironment.ManagedLibraryMgr.InstallLibrary(repo, filepath, overwrite));
        }

        public void uninstall_library(ILibRepository repository, IManagedLib library)
        {
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);
            IManagedLibrary lib = ManagedLib.Unwrap(library);

            APEnvironment.ManagedLibraryMgr.UninstallLibrary(repo, lib);

        }

        /// <summary>
        /// Returns null when the repository has no library of that name, so the script sees no
        /// result rather than an exception.
        /// </summary>
        public IManagedLib get_library(String name, ILibRepository repository)
        {
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);
            IManagedLibrary lib = APEnvironment.ManagedLibraryMgr.GetLibrary(repo, name);

            if (lib == null)
            {
                return null;
            }

            return new ManagedLib(lib);
        }

        /// <summary>
        /// Lists the libraries of a single repository. The overload below lists libraries across
        /// repositories.
        /// </summary>
        public IList<Object> get_all_libraries(ILibRepository repository)
        {
            IManagedLibraryRepository repo = LibRepository.Unwrap(repository);

            Object[] tuple = Array.ConvertAll(APEnvironment.ManagedLibraryMgr.GetAllLibraries(repo), ManagedLib.Wrap);
            return _executor.Engine.CreatePythonTuple(tuple);
        }

        /// <summary>
        /// excludeShadowedLibs is forwarded to GetAllLibraries unchanged.
        /// </summary>
        public IList<Object> get_all_libraries(Boolean excludeShadowedLibs)
        {
            Object[] tuple = Array.ConvertAll(APEnvironment.ManagedLibraryMgr.GetAllLibraries(excludeShadowedLibs), ManagedLib.Wrap);
            return _executor.Engine.CreatePythonTuple(tuple);
        }

        /// <summary>
        /// On success, returns a two-item tuple: the library, then the repository it was found in.
        /// Returns null when nothing matches displayName.
        /// </summary>
        public IList<Object>? find_library(String displayName)
        {
            IManagedLibraryRepository repo;
            IManagedLibrary lib = APEnvironment.ManagedLibraryMgr.FindLibrary(displayName, out repo);
            if (lib != null)
            {
                return _executor.Engine.CreatePythonTuple(new ManagedLib(lib), new LibRepository(repo));
            }
            return null;
        }

    }


    /// <summary>
    /// Script wrapper around one managed library. Its properties read straight from the wrapped
    /// object.
    /// </summary>
    internal sealed class ManagedLib : IManagedLib
    {
        private readonly IManagedLibrary _library;

        internal ManagedLib(IManagedLibrary library) { _library = library; }

        internal static ManagedLib Wrap(IManagedLibrary library)
        {
            return new ManagedLib(library);
        }

        /// <summary>
        /// Only this class holds the underlying library, so any other IManagedLib implementation is
        /// rejected with ArgumentException.
        /// </summary>
        internal static IManagedLibrary Unwrap(IManagedLib library)
        {
            if (library == null)
            {
                throw new ArgumentNullException("library");
            }
            ManagedLib lib = library as ManagedLib;
            if (lib == null)
            {
                throw new ArgumentException(string.Format(Resources.Invalid_Implementation, library.GetType(), typeof(IManagedLibrary)));
            }
            return lib._library;
        }

        public String displayname { get { return _library.DisplayName; } }

        public String company { get { return _library.Company; } }

        public String title { get { return _library.Title; } }

        public Version version { get { return _library.Version; } }

        public String default_namespace { get { return _library.DefaultNamespace; } }

        /// <summary>
        /// Returned exactly as the library provides it, with no wrapping.
        /// </summary>
        public IList<Object> dependencies { get { return _library.Dependencies; } }

        /// <summary>
        /// Needs the library to implement IManagedLibrary2. Each category guid is wrapped through
        /// LibCategory.Wrap(Guid), which looks the category up in the manager. A null guid array
        /// gives an empty tuple. The tuple is built through APEnvironment.ScriptEngine because this
        /// class holds no executor.
        /// </summary>
        public IList<Object> categories
        {
            get
            {
                IManagedLibrary2 library = _library as IManagedLibrary2;

                if (library == null)
                {
                    throw new InvalidOperationException(Resources.IManagedLibrary2_needed);
                }

                Guid[] categoryGuids = library.CategoryIds;

                if (categoryGuids == null)
                {
                    return APEnvironment.ScriptEngine.CreatePythonTuple();
                }

                Object[] tuple = Array.ConvertAll(categoryGuids, LibCategory.Wrap);
                return APEnvironment.ScriptEngine.CreatePythonTuple(tuple);
            }
        }

        /// <summary>
        /// Two wrappers are equal when their wrapped libraries are equal, and GetHashCode uses the
        /// same object. Any other implementation, or null, is never equal.
        /// </summary>
        public Boolean Equals(IManagedLib other)
        {
            ManagedLib lib = other as ManagedLib;
            if (lib == null)
            {
                return false;
            }
            return _library.Equals(lib._library);
        }

        public override Boolean Equals(Object obj)
        {
            return Equals(obj as IManagedLib);
        }

        public override Int32 GetHashCode()
        {
            return _library.GetHashCode();
        }

        public override String ToString()
        {
            return displayname;
        }
    }

    /// <summary>
    /// Script wrapper around one library category. Its identity is the category Id.
    /// </summary>
    internal class LibCategory : ILibCategory
    {
        private readonly ILibraryCategory _category;

        internal LibCategory(ILibraryCategory category)
        {
            _category = category;
        }

        /// <summary>
        /// Resolves the category through the manager by guid. This is used for parent links and for
        /// category ids coming from libraries.
        /// </summary>
        internal LibCategory(Guid guid) : this(APEnvironment.ManagedLibraryMgr.GetLibraryCategory(guid)) { }

        internal static LibCategory Wrap(ILibraryCategory category)
        {
            return new LibCategory(category);
        }

        internal static LibCategory Wrap(Guid guid)
        {
            return new LibCategory(guid);
        }

        internal static ILibraryCategory Unwrap(ILibCategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }
            LibCategory c = category as LibCategory;
            if (c == null)
            {
                throw new ArgumentException(string.Format(Resources.Invalid_Implementation, category.GetType(), typeof(ILibraryCategory)));
            }
            return c._category;
        }


        public Guid guid { get { return _category.Id; } }

        /// <summary>
        /// Guid.Empty marks a top-level category and gives null. Otherwise the parent is resolved
        /// again on every read.
        /// </summary>
        public ILibCategory parent { get { return _category.ParentCategoryId == Guid.Empty ? null : new LibCategory(_category.ParentCategoryId); } }

        /// <summary>
        /// A null default name becomes an empty string, so CompareTo and ToString always have a
        /// string to work with.
        /// </summary>
        public String default_name { get { return _category.DefaultName ?? String.Empty; } }

        /// <summary>
        /// name falls back to default_name when the localized lookup returns null, while
        /// localized_name falls back to an empty string. The two differ only in the flag passed to
        /// GetLocalizedName.
        /// </summary>
        public String name { get { return _category.GetLocalizedName(System.Globalization.CultureInfo.CurrentUICulture, true) ?? default_name; } }

        public String localized_name { get { return _category.GetLocalizedName(System.Globalization.CultureInfo.CurrentUICulture, false) ?? String.Empty; } }

        public Version version { get { return _category.Version.ToVersion(); } }

        /// <summary>
        /// Orders by default_name, then version, then guid, and a null other always sorts first.
        /// Example: "Util" 1.0 against "Util" 2.0 ties on name, so the version decides and 1.0
        /// comes first.
        /// </summary>
        public Int32 CompareTo(ILibCategory other)
        {
            if (other == null)
            {
                return 1;
            }
            Int32 result = default_name.CompareTo(other.default_name);
            if (result == 0)
            {
                result = version.CompareTo(other.version);
                if (result == 0)
                {
                    result = guid.CompareTo(other.guid);
                }
            }
            return result;
        }

        /// <summary>
        /// Equality uses the guid only, so wrappers of different category objects with the same Id
        /// are equal. This matches GetHashCode, which hashes the Id.
        /// </summary>
        public Boolean Equals(ILibCategory other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return this.guid.Equals(other.guid);
        }

        public override Boolean Equals(Object obj)
        {
            return Equals(obj as ILibCategory);
        }

        public override Int32 GetHashCode()
        {
            return _category.Id.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format("LibCategory({0},{1})", default_name, version);
        }

    }

    /// <summary>
    /// Script wrapper around one managed library repository. Its properties read straight from the
    /// wrapped object.
    /// </summary>
    internal class LibRepository : ILibRepository
    {
        private readonly IManagedLibraryRepository _repo;

        internal LibRepository(IManagedLibraryRepository repo)
        {
            _repo = repo;
        }

        internal static LibRepository Wrap(IManagedLibraryRepository repo)
        {
            return new LibRepository(repo);
        }

        /// <summary>
        /// Rejects null, and rejects any ILibRepository that is not this class, because only this
        /// class holds the underlying repository.
        /// </summary>
        internal static IManagedLibraryRepository Unwrap(ILibRepository repo)
        {
            if (repo == null)
            {
                throw new ArgumentNullException("repo");
            }
            LibRepository l = repo as LibRepository;
            if (l == null)
            {
                throw new ArgumentException(string.Format(Resources.Invalid_Implementation, repo.GetType(), typeof(ILibRepository)));
            }
            return l._repo;
        }

        public Boolean editable { get { return _repo.Editable; } }

        public String name { get { return _repo.Name; } }

        public String root_folder { get { return _repo.RootFolder; } }

        /// <summary>
        /// Two wrappers are equal when their wrapped repositories are equal, and GetHashCode hashes
        /// the same object, so the two stay consistent.
        /// </summary>
        public Boolean Equals(ILibRepository other)
        {
            LibRepository repo = other as LibRepository;
            if (repo == null)
            {
                return false;
            }
            return _repo.Equals(repo._repo);
        }

        public override Boolean Equals(Object obj)
        {
            return Equals(obj as ILibRepository);
        }

        public override Int32 GetHashCode()
        {
            return _repo.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format("LibRepository({0}, {1})", this.name, this.root_folder);
        }
    }

}
