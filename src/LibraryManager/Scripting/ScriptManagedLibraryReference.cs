/*
 * Exposes a managed library item to scripts: the base class holds the manager and item, and this
 * subclass reports itself as managed and returns the item's library.
 */
using System;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;


namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{

    internal class ScriptManagedLibraryReference : ScriptLibraryReference<IManagedLibManItem>, IScriptManagedLibraryReference
    {
        internal ScriptManagedLibraryReference(ScriptLibManObject manager, IManagedLibManItem libManItem) : base(manager, libManItem) { }

        public override Boolean is_managed { get { return true; } }

        /// <summary>
        /// Calls ManagedLib.Wrap on every read and caches nothing here.
        /// </summary>
        public IManagedLib managed_library { get { return ManagedLib.Wrap(MyItem.ManagedLibrary); } }
    }

}
