/*
 * Returns the language model's precompile utilities as IPreCompileUtilities6 and caches a
 * successful cast. If the utilities lack that interface, every access repeats the lookup and
 * throws InvalidOperationException.
 */
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
  internal static class Common
  {
    private static IPreCompileUtilities6 s_preCompileUtilities6;

    internal static IPreCompileUtilities6 PreCompileUtilities6
    {
      get
      {
        if (s_preCompileUtilities6 == null)
        {
          s_preCompileUtilities6 = APEnvironment.LanguageModelUtilities.PreCompileUtils as IPreCompileUtilities6;
        }
        
        if (s_preCompileUtilities6 == null)
        {
          throw new System.InvalidOperationException(Resources.IPrecompileUtilities6_needed);
        }

        return s_preCompileUtilities6;
      }
    }
  }
}
