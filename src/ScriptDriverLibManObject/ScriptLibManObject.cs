/*
 * Exposes a library manager object to scripts: listing, adding and removing library references,
 * looking them up by name or id, enumerating them, and downloading missing libraries. Reads go
 * through GetReadable, which fetches the object from the object manager again on each call. Writes
 * open a Modifyable session and change its writable copy, then call Commit. Leaving the using
 * block without Commit cancels the session. After each add, once the session is committed, unbound
 * placeholders are resolved against the new item by its id. Wrap picks the script reference type
 * that fits the interfaces an item implements.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELTELOR.ElreVia.LibManEditor;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
  class ScriptLibManObject : IScriptLibManObject3
  {
    private readonly IScriptObject _baseObject;

    public ScriptLibManObject(IScriptObject baseObject)
    {
      this._baseObject = baseObject;
    }

    internal ILibManObject GetReadable()
    {
      return (ILibManObject)APEnvironment.ObjectMgr.GetObjectToRead(_baseObject.handle, _baseObject.guid).Object;
    }

    internal Modifyable GetModifyable()
    {
      return new Modifyable(APEnvironment.ObjectMgr.GetObjectToModify(_baseObject.handle, _baseObject.guid));
    }

    #region IScriptLibManObject Members

    /// <summary>
    /// Only the item names are returned, in the order GetAllLibraries yields them.
    /// </summary>
    public IList<string> get_libraries(bool recursive)
    {
      var libManItems = GetReadable().GetAllLibraries(recursive);

      var libManItemsNames = new string[libManItems.Length];
      for (int i = 0; i < libManItemsNames.Length; i++)
      {
        libManItemsNames[i] = libManItems[i].Name;
      }

      return libManItemsNames;
    }

    public void add_library(string name)
    {
      int id;
      using (var wrapper = GetModifyable())
      {
        // Creating an item by name needs ILibManObject2, so other implementations are rejected
        // before anything changes, and Dispose then cancels the session.
        var libman = wrapper.LibManObject as ILibManObject2;
        if (libman == null)
          throw new System.InvalidOperationException(Resources.LibManObjectDoesNotImplementILibManObject2);

        var libManItem = libman.CreateManagedLibManItem(name, -1);
        var attrs = libManItem as IExtendedLibManItemAttributes;
        // Attributes are set only when the item supports them: the item is not hidden as a
        // dependency, does not publish symbols in the container, and is marked QualifiedOnly.
        if (attrs != null)
        {
          attrs.HideWhenReferencedAsDependency = false;
          attrs.PublishSymbolsInContainer = false;
        }
        var attrs4 = libManItem as IExtendedLibManItemAttributes4;
        if (attrs4 != null)
          attrs4.QualifiedOnly = true;

        id = libman.Add(libManItem);
        // Loading runs inside the session, before Commit, and TryLoad keeps a failed load from
        // aborting the add.
        TryLoad(libManItem);

        wrapper.Commit();
      }
      // Now that we added a new library, it may happen that this is a superseding version of a library that was still unbound.
      // If this is the case, we want to resolve it immediately..
      ResolveUnboundPlaceholdersRecursively(id);
    }

    

    public void add_placeholder(string name, string default_resolution)
    {
      int id;
      using (var wrapper = GetModifyable())
      {
        // Placeholders need ILibManObject3; without it, InvalidOperationException is thrown and
        // nothing is added.
        var libman = wrapper.LibManObject as ILibManObject3;
        if (libman == null)
          throw new InvalidOperationException(Resources.LibManObjectDoesNotImplementILibManObject3);

        var libManItem = libman.CreatePlaceholderLibManItem(name, default_resolution, -1);
        id = libman.Add(libManItem);
        TryLoad(libManItem);

        wrapper.Commit();
      }
      // Now that we added a new library, it may happen that this is a superseding version of a library that was still unbound.
      // If this is the case, we want to resolve it immediately..
      ResolveUnboundPlaceholdersRecursively(id);
    }

    public void remove_library(string name)
    {
      using (var wrapper = GetModifyable())
      {
        foreach (var libManItem in wrapper.LibManObject.GetAllLibraries(false))
        {
          // This match ignores case, whereas the string indexer compares names exactly. Only
          // top-level items are searched, and the first match is removed.
          if (name.Equals(libManItem.Name, StringComparison.OrdinalIgnoreCase))
          {
            wrapper.LibManObject.Remove(libManItem);
            wrapper.Commit();
            return;
          }
        }
      }
      // This is reached only when no item matched. The session was disposed without Commit, so the
      // object is unchanged.
      throw new KeyNotFoundException(string.Format(Resources.LibraryX0WasNotFound, name));
    }

    #endregion

    #region IScriptLibManObjectMarker Members

    public bool is_libman
    {
      get { return true; }
    }

    #endregion

    #region IScriptLibraryReferences Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// As an iterator, this fetches the library array only when enumeration starts, then walks that
    /// array.
    /// </summary>
    public IEnumerator<IScriptLibraryReference> GetEnumerator()
    {
      var itemsOfLibMan = this.GetReadable().GetAllLibraries(false);

      foreach (var item in itemsOfLibMan)
      {
        yield return Wrap(item);
      }
    }

    /// <summary>
    /// Counts only top-level items, the same set that enumeration yields.
    /// </summary>
    public int __len__()
    {
      return this.GetReadable().GetAllLibraries(false).Length;
    }

    public IScriptLibraryReference this[string name]
    {
      get
      {
        var itemsOfLibMan = this.GetReadable().GetAllLibraries(false);
        
        foreach (var item in itemsOfLibMan)
        {
          // String.Equals is ordinal and case-sensitive, so "Lib" does not find "lib".
          if (item.Name.Equals(name))
            return Wrap(item);
        }
        throw new KeyNotFoundException(name);
      }
    }

    public IScriptLibraryReference this[long id]
    {
      get
      {
        return Wrap(this.GetReadable().Find(id));
      }
    }

    #endregion

    public IScriptLibraryReferences references { get { return this; } }

    /// <summary>
    /// Unlike the string overload, this needs only ILibManObject. The managed library is unwrapped
    /// into an item that gets the same attributes, then it is added, loaded and committed.
    /// </summary>
    public void add_library(IManagedLib library)
    {
      int id;
      using (var wrapper = GetModifyable())
      {
        var libman = wrapper.LibManObject;

        var managedLibrary = ManagedLib.Unwrap(library);
        var libManItem = libman.CreateManagedLibManItem(managedLibrary);

        var attrs = libManItem as IExtendedLibManItemAttributes;
        if (attrs != null)
        {
          attrs.HideWhenReferencedAsDependency = false;
          attrs.PublishSymbolsInContainer = false;
        }
        var attrs4 = libManItem as IExtendedLibManItemAttributes4;
        if (attrs4 != null)
        {
          attrs4.QualifiedOnly = true;
        }

        id = libman.Add(libManItem);

        TryLoad(libManItem);

        wrapper.Commit();
      }
      // Now that we added a new library, it may happen that this is a superseding version of a library that was still unbound.
      // If this is the case, we want to resolve it immediately..
      ResolveUnboundPlaceholdersRecursively(id);
    }

    /// <summary>
    /// ILibManItem2 supplies its own TryLoad. Other items fall back to Load with every exception
    /// discarded, so a failing load cannot abort an add.
    /// </summary>
    private static void TryLoad(ILibManItem item)
    {
      var item2 = item as ILibManItem2;
      if (item2 != null)
      {
        item2.TryLoad();
        return;
      }

      try
      {
        item.Load();
      }
      catch
      {
      }
    }

    public void add_placeholder(string name, IManagedLib default_resolution)
    {
      // Delegates to the string overload, with the library's display name as the default
      // resolution.
      add_placeholder(name, default_resolution.displayname);
    }

    private void ResolveUnboundPlaceholdersRecursively(int id)
    {
      // Errors here are swallowed, so they never surface from the add methods after the library
      // has been committed.
      try
      {
        var containingLibManItem = this.GetReadable()[id];
        var loader = APEnvironment.LibraryLoader;
        loader.ResolveUnboundPlaceholdersRecursively(_baseObject.handle, _baseObject.guid,
          containingLibManItem, null);
      }
      catch
      {
      }
    }

    public void download_missing_libraries()
    {
      // Both the interface and LibraryDownloadSupported must hold; otherwise
      // InvalidOperationException is thrown before anything is collected.
      var libManObj = GetReadable() as ILibManObjectSupportsLibraryDownload;
      if (libManObj == null || !libManObj.LibraryDownloadSupported)
        throw new InvalidOperationException("This library manager does not support downloading missing libraries.");


      IEnumerable<ILibraryDownloadItem> libsToDownload = libManObj.CollectUnavailableLibraries();

      APEnvironment.LibraryDownloadManager.Download(libsToDownload.ToArray(), DummyProgress.Instance);
    }

    /// <summary>
    /// A progress sink that ignores every report; Aborting is always false.
    /// </summary>
    class DummyProgress : IProgressCallback
    {
      public static readonly IProgressCallback Instance = new DummyProgress();

      #region IProgressCallback Members

      public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
      {
      }

      public void TaskProgress(string stItem)
      {
      }

      public void TaskProgress(string stItem, int nItemsCompletedIncrement)
      {
      }

      public void Finish()
      {
      }

      public bool Abortable { get; set; }

      public bool Aborting
      {
        get { return false; }
      }

      #endregion
    }

    #region struct Modifyable

    /// <summary>
    /// Holds a writable copy from GetObjectToModify. Dispose hands it back to SetObject with false,
    /// and Commit with true.
    /// </summary>
    internal struct Modifyable : IDisposable
    {
      private IMetaObject _metaObject;
      readonly internal ILibManObject LibManObject;

      internal Modifyable(IMetaObject meta) // Wrapper should not be public
      {
        _metaObject = meta;
        this.LibManObject = (ILibManObject)meta.Object;
      }

      #region IDisposable Members

      /// <summary>
      /// Cancels the modification session.
      /// </summary>
      public void Dispose()
      {
        if (_metaObject != null)
        {
          APEnvironment.ObjectMgr.SetObject(_metaObject, false, null);
          _metaObject = null;
        }
      }

      /// <summary>
      /// Commits changes made in the modification session.
      /// </summary>
      internal void Commit()
      {
        if (_metaObject != null)
        {
          APEnvironment.ObjectMgr.SetObject(_metaObject, true, null);
          _metaObject = null;
        }
      }

      #endregion
    }

    #endregion

    internal IScriptLibraryReference Wrap(ILibManItem libManItem)
    {
      // The specialised wrappers are used only when an item implements both
      // IExtendedLibManItemAttributes4 and ILibManItem5. Any other item gets the generic
      // ScriptLibraryReference.
      if (libManItem is IExtendedLibManItemAttributes4 && libManItem is ILibManItem5)
      {
        var managed = libManItem as IManagedLibManItem;
        if (managed != null)
        {
          return new ScriptManagedLibraryReference(this, managed);
        }

        var placeholder = libManItem as IPlaceholderLibManItem4;
        if (placeholder != null)
        {
          return new ScriptPlaceholderReference(this, placeholder);
        }
      }

      return new ScriptLibraryReference<ILibManItem>(this, libManItem);
    }

  }
}
