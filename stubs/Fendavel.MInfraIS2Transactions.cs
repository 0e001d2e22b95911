/*
 * Stand-in for the Fendavel.MInfraIS2Transactions library: the exception a TA_ find throws for a
 * missing record.
 */
using System;

namespace Fendavel.MInfraIS2Transactions
{
    public class DBCMIOBRecordNotFoundException : Exception
    {
        public DBCMIOBRecordNotFoundException(string message) : base(message)
        {
        }
    }
}
