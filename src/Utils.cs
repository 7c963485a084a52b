using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Common
{
    public static class Utils
    {
        /// <summary>
        /// 1 is the default that the SQL's ISNULL gives.
        /// </summary>
        public enum TipoChiusuraEstesa
        {
            Full = 1
        }

        /// <summary>
        /// The company's SuitAddOnType in TD1_SYNC_AZIENDA; SuitRetail when there is no row or it is NULL.
        /// </summary>
        public static AddOnType GetAddOnType(string azienda)
        {
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string sql = "Select isnull(SuitAddOnType, 1) from TD1_SYNC_AZIENDA where Azienda = @azienda";
            using (DbCommand dbCommand = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(dbCommand, "azienda", DbType.String, azienda);
                object addOnType = db.ExecuteScalar(dbCommand);
                return addOnType == null ? AddOnType.SuitRetail : (AddOnType)(short)addOnType;
            }
        }
    }
}
