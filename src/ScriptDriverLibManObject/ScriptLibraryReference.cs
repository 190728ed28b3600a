/*
 * Script-side view of one library item, which holds only the manager and the item's id. Every read
 * looks the item up again through a fresh read copy. Every setter goes through
 * PerformWithWriteable, which finds the item by id in a writable copy, applies the change and
 * commits. The typed views cast the item directly, so reading an attribute the item does not
 * implement throws InvalidCastException.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
  class ScriptLibraryReference<T>: IScriptLibraryReference where T : ILibManItem
  {
    internal readonly ScriptLibManObject Manager;
    /// <summary>
    /// No item is cached; each property resolves Id anew, so reads reflect the manager's current
    /// state.
    /// </summary>
    internal readonly long Id;

    internal ILibManItem LibManItem
    {
      get { return Manager.GetReadable().Find(Id); }
    }

    internal T MyItem
    {
      get { return (T) LibManItem; }
    }

    internal IExtendedLibManItemAttributes Extended
    {
      get
      {
        return (IExtendedLibManItemAttributes)LibManItem;
      }
    }

    internal IExtendedLibManItemAttributes4 Extended4
    {
      get
      {
        return (IExtendedLibManItemAttributes4)LibManItem;
      }
    }

    internal IExtendedLibManItemAttributes5 Extended5
    {
      get
      {
        return (IExtendedLibManItemAttributes5)LibManItem;
      }
    }

    internal ILibManItem5 LibManItem5
    {
      get
      {
        return (ILibManItem5)LibManItem;
      }
    }

    internal ScriptLibraryReference(ScriptLibManObject manager, T libManItem)
    {
      Manager = manager;
      Id = libManItem.Id;
    }

    protected void PerformWithWriteable<TSubtype>(Action<TSubtype> action)
    {
      using (var wrapper = Manager.GetModifyable())
      {
        // The cast to TSubtype is direct. If it fails or the action throws, Commit is skipped and
        // Dispose cancels the session.
        var subtypeItem = (TSubtype)wrapper.LibManObject.Find(Id);
        action.Invoke(subtypeItem);
        wrapper.Commit();
      }
    }

    public long id 
    {
      get
      {
        return Id;
      }
    }

    /// <summary>
    /// The base answer is false; nothing in this class reports a placeholder or managed item.
    /// </summary>
    public virtual bool is_placeholder
    {
      get { return false; }
    }

    public virtual bool is_managed
    {
      get { return false; }
    }

    public string name
    {
      get
      {
        return LibManItem.Name;
      }
    }

    public string @namespace
    {
      get
      {
        return LibManItem.Namespace;
      }
      set
      {
        PerformWithWriteable<ILibManItem>(i => i.Namespace = value);
      }
    }

    public bool system_library
    {
      get { return LibManItem.SystemLibrary; }
    }

    public IList<IScriptLibraryReference> get_dependencies()
    {
      ILibManItem[] libManItems = LibManItem.GetDependencies();
      // A null or empty dependency list gives an empty array. Otherwise each item is wrapped
      // through the manager's Wrap and returned in a read-only collection.
      if (libManItems == null || libManItems.Length == 0)
        return new IScriptLibraryReference[0];

      List<IScriptLibraryReference> libManItemsList = new List<IScriptLibraryReference>(libManItems.Length);
      libManItemsList.AddRange(libManItems.Select(Manager.Wrap));
      return new ReadOnlyCollection<IScriptLibraryReference>(libManItemsList);
    }

    public IScriptLibraryParameters parameters
    {
      get
      {
        // A new parameters view bound to this reference is created on each access.
        return new ScriptLibraryParameters<T>(this);
      }
    }

    public bool hide_when_referenced_as_depencency
    {
      get
      {
        return Extended.HideWhenReferencedAsDependency;
      }
      set
      {
        PerformWithWriteable<IExtendedLibManItemAttributes>(i => i.HideWhenReferencedAsDependency = value);
      }
    }

    public bool publish_symbols_in_container
    {
      get
      {
        return Extended.PublishSymbolsInContainer;
      }
      set
      {
        PerformWithWriteable<IExtendedLibManItemAttributes>(i => i.PublishSymbolsInContainer = value);
      }
    }

    public bool qualified_only
    {
      get
      {
        return Extended4.QualifiedOnly;
      }
      set
      {
        PerformWithWriteable<IExtendedLibManItemAttributes4>(i => i.QualifiedOnly = value);
      }
    }


    /// <summary>
    /// Both reading and writing Optional need IExtendedLibManItemAttributes5.
    /// </summary>
    public bool optional
    {
      get
      {
        return Extended5.Optional;
      }
      set
      {
        PerformWithWriteable<IExtendedLibManItemAttributes5>(i => i.Optional = value);
      }
    }

  }
}
