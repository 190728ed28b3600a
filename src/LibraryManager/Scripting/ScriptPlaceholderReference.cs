/*
 * Script view of a placeholder library reference. Reads come from the item through MyItem. Changes
 * to the default resolution and the redirection go through writable forms of the library manager
 * object.
 */
using System;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;


namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{

    internal class ScriptPlaceholderReference : ScriptLibraryReference<IPlaceholderLibManItem4>, IScriptPlaceholderReference
    {
        internal ScriptPlaceholderReference(ScriptLibManObject manager, IPlaceholderLibManItem4 libManItem) : base(manager, libManItem) { }

        public override Boolean is_placeholder { get { return true; } }

        public String placeholder_name { get { return MyItem.PlaceholderName; } }

        public String default_resolution
        {
            get
            {
                return MyItem.DefaultResolution;
            }
            set
            {
                // The setter writes through PerformWithWriteable, using the IPlaceholderLibManItem
                // view of the item.
                this.PerformWithWriteable<IPlaceholderLibManItem>(p => p.DefaultResolution = value);
            }
        }

        public String effective_resolution
        {
            get
            {
                // Returns the display name of the library that currently resolves the placeholder,
                // or null when there is none.
                IManagedLibrary lib = MyItem.EffectiveResolution;
                if (lib == null)
                {
                    return null;
                }
                return lib.DisplayName;
            }
        }

        public Boolean is_redirected { get { return MyItem.RedirectedResolution; } }

        public String get_redirection()
        {
            // The redirection is read from the readable manager object and looked up by this
            // placeholder's name.
            return ((ILibManObject5)Manager.GetReadable()).PlaceholderRedirection.GetRedirectedPlaceholderResolution(placeholder_name);
        }

        public void set_redirection(String fixed_resolution = "")
        {
            using ScriptLibManObject.Modifyable w = Manager.GetModifyable();
            ((ILibManObject5)w.LibManObject).PlaceholderRedirection.SetRedirectedPlaceholderResolution(placeholder_name, fixed_resolution);
            // The redirection is set for this placeholder name in the modifiable manager object,
            // and Commit applies it.
            w.Commit();
        }

        public String resolution_info { get { return MyItem.ResolutionInfo; } }

        public Guid resolver_guid { get { return MyItem.ResolverGuid; } }
    }

}
