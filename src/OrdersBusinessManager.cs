/*
 * Declares an order business manager class with no fields and no behavior beyond a parameterless
 * constructor, so instances hold no state.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.ServiceModel;

using BelvaTro.Server.Services;
using BelvaTro.Services.Beans;
using BelvaTro.Server;
using BelvaTro.Common.Encryption;
using BelvaTro.Common.Logging;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Utilities;
using BelvaTro.Server.Business;

namespace BelvaTro.Services.ServiceManager
{
    public class OrdersBusinessManager
    {

        /// <summary>
        /// The constructor performs no setup, so creating an instance needs no configuration or
        /// database access.
        /// </summary>
        public OrdersBusinessManager()
        {
        }
    }
}
