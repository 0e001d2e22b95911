/*
 * Reads one manifest resource into the static BINARY byte array once, when ResourceBlob is first
 * used. The resource name is the executing assembly's simple name written twice, so an assembly
 * named A reads resource "AA". Here that resource is an empty placeholder, and GetString stands in
 * for the string table.
 */
using System.Reflection;

namespace AssemblyLoader
{
  internal sealed class ResourceBlob
  {
    internal static readonly byte[] BINARY;

    static ResourceBlob()
    {
      if (ResourceBlob.BINARY != null)
        return;
      var executingAssembly = Assembly.GetExecutingAssembly();
      var manifestResourceStream = executingAssembly.GetManifestResourceStream(executingAssembly.GetName().Name + executingAssembly.GetName().Name);
      ResourceBlob.BINARY = StreamHelper.ReadFully(manifestResourceStream);
    }

    public ResourceBlob()
    {
    }

    /// <summary>
    /// Stand-in: the string table in BINARY is not shipped, so the text only names its offset.
    /// </summary>
    internal static string GetString(int offset)
    {
      return "#" + offset;
    }
  }
}
