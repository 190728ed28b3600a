# Sample script for the example host: prints what the driver's calls return.
# Base.library and Text.library are installed into a repository in a temporary folder;
# Logging.library is left for download_missing_libraries(), which takes it from this folder.
import clr
from System import Guid
from System.IO import Path, Directory, File

here = Path.GetDirectoryName(Path.GetFullPath(__file__))
root = Path.Combine(Path.GetTempPath(), "libman-sample-" + str(Guid.NewGuid()))
def folder(name):
    return Directory.CreateDirectory(Path.Combine(root, name)).FullName

print("== librarymanager")
repo = librarymanager.insert_repository(folder("samples"), "Samples", -1)
print("repositories:", [str(r) for r in librarymanager.repositories])
print("name, root_folder, editable:", repo.name, repo.root_folder == folder("samples"), repo.editable)
print("repositories[0] == repo:", librarymanager.repositories[0] == repo)
try:
    librarymanager.insert_repository(folder("other"), "Samples", -1)
except ValueError as e:
    print("insert_repository with a used name:", e)

base = librarymanager.install_library(Path.Combine(here, "Base.library"), repo, False)
text = librarymanager.install_library(Path.Combine(here, "Text.library"), repo, False)
print("installed:", base, "and", text)
print("get_file_path:", Path.GetFileName(librarymanager.get_file_path(text)))
print("library:", text.displayname, "|", text.title, text.version, text.company, text.default_namespace, list(text.dependencies))
print("get_library('Base, * (ACME)'):", librarymanager.get_library("Base, * (ACME)", repo), "== base:", librarymanager.get_library("Base, * (ACME)", repo) == base)
print("get_library('Nothing, 1.0.0.0 (ACME)'):", librarymanager.get_library("Nothing, 1.0.0.0 (ACME)", repo))
print("get_all_libraries(repo):", [str(l) for l in librarymanager.get_all_libraries(repo)])

second = librarymanager.insert_repository(folder("second"), "Second", 0)
librarymanager.install_library(Path.Combine(here, "Base.library"), second, False)
print("with a second repository first:", [r.name for r in librarymanager.repositories])
print("get_all_libraries(False):", [str(l) for l in librarymanager.get_all_libraries(False)])
print("get_all_libraries(True):", [str(l) for l in librarymanager.get_all_libraries(True)])
found = librarymanager.find_library("Base, 1.0.0.0 (ACME)")
print("find_library:", found[0], "in", found[1].name)
librarymanager.move_repository(second, 1)
print("after move_repository(second, 1):", [r.name for r in librarymanager.repositories])
librarymanager.update_repository(second, "Moved", folder("moved"), True)
print("after update_repository:", second, [str(l) for l in librarymanager.get_all_libraries(second)])
try:
    librarymanager.update_repository(second, None, None, False)
except ValueError as e:
    print("update_repository without name and location:", e)
librarymanager.uninstall_library(second, librarymanager.get_library("Base, 1.0.0.0 (ACME)", second))
print("after uninstall_library:", [str(l) for l in librarymanager.get_all_libraries(second)])
librarymanager.remove_repository(second, True)
print("after remove_repository:", [r.name for r in librarymanager.repositories], "folder deleted:", not Directory.Exists(Path.Combine(root, "moved")))

print("categories:", [str(c) for c in librarymanager.categories])
print("top_level_categories:", [str(c) for c in librarymanager.top_level_categories])
category = text.categories[0]
print("category of Text:", category.guid, category.default_name, category.name, repr(category.localized_name), category.version)
print("its parent:", category.parent, "== get_category:", category.parent == librarymanager.get_category(category.parent.guid))
print("ordering by name: Utilities.CompareTo(Text):", category.parent.CompareTo(category), "Text.CompareTo(Utilities):", category.CompareTo(category.parent), "with itself:", category.CompareTo(category))

print("== a project's library managers")
print("app.is_libman:", app.is_libman, "proj.has_library_manager:", proj.has_library_manager)
lm = proj.get_library_manager()
print("created:", proj.has_library_manager, "lm.is_libman:", lm.is_libman, "found again:", proj.get_library_manager().guid == lm.guid)
applm = app.get_library_manager()
print("below the application:", app.has_library_manager, applm.guid != lm.guid, app.get_library_manager().guid == applm.guid)

lm.add_library("Text, * (ACME)")
applm.add_library(base)
lm.add_placeholder("Strings", "Text, 2.1.0.0 (ACME)")
lm.add_placeholder("Basics", base)
print("get_libraries(False):", list(lm.get_libraries(False)))
print("get_libraries(True):", list(lm.get_libraries(True)))
print("application's:", list(applm.get_libraries(False)))
refs = lm.references
print("references:", len(refs), [(r.id, r.name, r.is_managed, r.is_placeholder) for r in refs])
ref = refs["Text, * (ACME)"]
print("by id:", refs[ref.id].name)
print("reference:", ref.name, ref.namespace, ref.system_library, [d.name for d in ref.get_dependencies()], ref.managed_library)
print("flags:", ref.hide_when_referenced_as_depencency, ref.publish_symbols_in_container, ref.qualified_only, ref.optional)
ref.namespace = "T"
ref.hide_when_referenced_as_depencency = True
ref.publish_symbols_in_container = True
ref.qualified_only = False
ref.optional = True
print("set and read back:", ref.namespace, ref.hide_when_referenced_as_depencency, ref.publish_symbols_in_container, ref.qualified_only, ref.optional)

ph = refs["Strings"]
print("placeholder:", ph.placeholder_name, ph.default_resolution, ph.effective_resolution, ph.is_redirected, ph.get_redirection(), ph.resolution_info, ph.resolver_guid)
ph.set_redirection("Base, 1.0.0.0 (ACME)")
print("redirected:", ph.is_redirected, ph.get_redirection(), ph.effective_resolution, ph.resolution_info, ph.resolver_guid)
ph.set_redirection()
print("redirection removed:", ph.is_redirected, ph.get_redirection(), ph.effective_resolution)
ph.default_resolution = "Text, 9.9.9.9 (ACME)"
print("default resolution changed:", ph.default_resolution, ph.effective_resolution, ph.resolution_info, ph.resolver_guid)
ph.default_resolution = "Text, * (ACME)"
print("and changed back:", ph.default_resolution, ph.effective_resolution)

params = ref.parameters
print("parameters:", len(params), sorted(params), "greeting:", params["greeting"], "timeout:", params["Timeout"])
params["timeout"] = "T#10s"
print("written and read back:", params["TIMEOUT"])
try:
    params["nothing"]
except KeyError as e:
    print("unknown parameter: KeyError", e)

lm.remove_library("Basics")
print("after remove_library('Basics'):", list(lm.get_libraries(False)))
try:
    lm.remove_library("Basics")
except KeyError as e:
    print("remove_library of an unknown name: KeyError", e)

lm.add_library("Logging, 1.0.0.0 (ACME)")
print("find_library('Logging, 1.0.0.0 (ACME)') before download:", librarymanager.find_library("Logging, 1.0.0.0 (ACME)"))
lm.download_missing_libraries()
found = librarymanager.find_library("Logging, 1.0.0.0 (ACME)")
print("after download_missing_libraries():", found[0], "in", found[1].name)

Directory.Delete(root, True)
