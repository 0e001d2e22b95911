/*
 * Declares StreamHelper, which here has only an empty public constructor.
 */
namespace AssemblyLoader
{
  internal sealed class StreamHelper
  {
    public StreamHelper()
    {
    }
  }
}
