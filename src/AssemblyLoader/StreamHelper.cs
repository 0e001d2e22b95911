/*
 * Declares StreamHelper, whose ReadFully reads a stream to its end into a byte array.
 */
using System.IO;

namespace AssemblyLoader
{
  internal sealed class StreamHelper
  {
    public StreamHelper()
    {
    }

    public static byte[] ReadFully(Stream input)
    {
      using (var memoryStream = new MemoryStream())
      {
        input.CopyTo(memoryStream);
        return memoryStream.ToArray();
      }
    }
  }
}
