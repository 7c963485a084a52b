/*
 * Declares order operations keyed by an exchange token: InsertOrderQueue takes a record ID and a
 * byte payload, and GetInsertedOrder returns the constant 1 for any token and ID.
 */
using BelvaTro.Common;
using BelvaTro.Server;
using BelvaTro.Server.Services;
using BelvaTro.Server.Services.Beans;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.BusinessObjects;
using BelvaTro.BusinessObjects.Util;

namespace BelvaTro.Services.ServiceManager
{
    public class GestioneOrdiniManager
    {
        public void InsertOrderQueue(string TokenScambio, string UniqueRecordID, byte[] ArrayByte)
        {
        }

        public int GetInsertedOrder(string TokenScambio, int ID)
        {
            return 1;
        }
    }
}
