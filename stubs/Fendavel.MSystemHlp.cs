/*
 * Stand-in for the Fendavel.MSystemHlp library: console output and the MAC address container.
 */
using System;

namespace Fendavel.MSystemHlp
{
    public static class OutputHelper
    {
        public static void WriteLine(string str)
        {
            Console.WriteLine(str);
        }
    }
}

namespace Fendavel.MSystemHlp.Container
{
    /// <summary>
    /// A MAC address kept as its text; equal by that text, and serializable with XmlSerializer.
    /// </summary>
    public class MACAddress
    {
        public string Address;

        public MACAddress()
        {
        }

        public MACAddress(string address)
        {
            this.Address = address;
        }

        public override string ToString()
        {
            return this.Address;
        }

        public override bool Equals(object obj)
        {
            MACAddress other = obj as MACAddress;
            return other != null && string.Equals(this.Address, other.Address);
        }

        public override int GetHashCode()
        {
            return this.Address == null ? 0 : this.Address.GetHashCode();
        }
    }
}
