/*
 * Presents a library reference's parameters to scripts as a mapping from names to text. A read
 * returns the stored expression as a string. A write parses the text into an expression and stores
 * it in a modifiable copy of the library manager object, then commits. Every access first forces
 * the pre-compile contexts to exist, and names are upper-cased before they are looked up or
 * stored.
 */
using System;
using System.Collections.Generic;




using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    internal class ScriptLibraryParameters<T> : IScriptLibraryParameters where T : ILibManItem
    {
        private readonly ScriptLibraryReference<T> _scriptLibraryReference;

        public ScriptLibraryParameters(ScriptLibraryReference<T> scriptLibraryReference)
        {
            _scriptLibraryReference = scriptLibraryReference;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Enumerates the parameter names, which are the dictionary keys, after the pre-compile
        /// contexts have been loaded.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            this.EnsureLibrariesLoaded();
            return _scriptLibraryReference.LibManItem5.GetParameterValues().Keys.GetEnumerator();
        }

        public Int32 __len__()
        {
            this.EnsureLibrariesLoaded();
            return _scriptLibraryReference.LibManItem5.GetParameterValues().Count;
        }

        public String this[String name]
        {
            get
            {
                this.EnsureLibrariesLoaded();
                // Because of upper-casing, "myParam" and "MYPARAM" address the same entry. A null
                // stored expression raises KeyNotFoundException with the upper-cased name.
                name = name.ToUpperInvariant();
                Core.LanguageModel.IExpression expr = _scriptLibraryReference.LibManItem5.GetParameterValues()[name];
                if (expr == null)
                {
                    throw new KeyNotFoundException(name);
                }
                return expr.ToString();
            }
            set
            {
                this.EnsureLibrariesLoaded();
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                name = name.ToUpperInvariant(); // as with all names in the library parameter range
                // The text is parsed as a single operand. All four scanner flags are passed as
                // false.
                Core.LanguageModel.IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(value, false, false, false, false);
                Core.LanguageModel.IParser parser = APEnvironment.LanguageModelMgr.CreateParser(scanner);
                Core.LanguageModel.IExpression expr = parser.ParseOperand();

                using ScriptLibManObject.Modifyable w = _scriptLibraryReference.Manager.GetModifyable();
                ((ILibManItem3)w.LibManObject.Find(_scriptLibraryReference.id)).GetParameterValues()[name] = expr;
                // The new expression is written into the item found by id in the modifiable
                // object, and Commit applies the change.
                w.Commit();
            }
        }

        /// <summary>
        /// Entry into scripting halts the async compilation currently running in core.
        /// Thus, it is up to the scripting driver to ensure that any data needed by the user
        /// in script are ready. Specifically for libmanitems, this is EnforcePresenceOfAllPreCompileContexts
        /// </summary>
        private void EnsureLibrariesLoaded()
        {
            // The lengthy operation is always finished in the finally block, even when enforcing
            // the pre-compile contexts throws.
            var progress = APEnvironment.Engine.StartLengthyOperation();
            try
            {
                Common.PreCompileUtilities6.EnforcePresenceOfAllPreCompileContexts(progress);
            }
            finally
            {
                progress.Finish();
            }
        }
    }

}
