/*
 * Reads the "Apotheke" connection string from the application configuration, which both the
 * reservation page method and the SaveERP service use to open their SQL connections.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace LORBEREN.PharmacyReservation.Data
{
    class DataAccess
    {
        internal static string GetConnectionString()
        {
            string strconn;
            try
            {
                strconn = System.Configuration.ConfigurationManager.ConnectionStrings["Apotheke"].ConnectionString;
            }
            catch (Exception e)
            {
                throw e;
            }
            return strconn;
        }
    }
}
