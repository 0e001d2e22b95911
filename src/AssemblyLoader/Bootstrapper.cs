/*
 * Loads an assembly from this assembly's own manifest resources once, when Bootstrapper is first
 * touched, and keeps it in the static resources field. The resource whose name equals the
 * executing assembly's simple name is read into a byte buffer by StreamHelper.ReadFully and passed
 * to Assembly.Load.
 */
using System.Reflection;

namespace AssemblyLoader
{
  internal sealed class Bootstrapper
  {
    private static readonly Assembly resources;

    static Bootstrapper()
    {
      if (resources != null)
        return;
      var executingAssembly = Assembly.GetExecutingAssembly();
      var name = executingAssembly.GetName().Name;
      var manifestResourceNames = executingAssembly.GetManifestResourceNames();
      // Only an exact name match is used; when no resource matches, the loop ends and resources
      // stays null.
      for (var index = 0; index < manifestResourceNames.Length; ++index)
      {
        if (name != manifestResourceNames[index])
          continue;
        using (var manifestResourceStream = executingAssembly.GetManifestResourceStream(name))
        {
          var buffer = StreamHelper.ReadFully(manifestResourceStream);
          // The loop breaks after the first match, so at most one assembly is loaded.
          Bootstrapper.resources = Assembly.Load(buffer);
        }
        break;
      }
    }

    public Bootstrapper()
    {
    }
  }
}
