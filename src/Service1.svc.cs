/*
 * Stores a reservation sent through the SaveERP JSON endpoint. The identifier and telephone number
 * arrive Base64-encoded, are decoded, and are inserted with fixed placeholder name and note
 * values. Unlike the page method, it does not run the prefix, length or checksum checks.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Data.SqlClient;
using LORBEREN.PharmacyReservation.Data;
using System.Data;

namespace LORBEREN.PharmacyReservation
{
    public class Service1 : IService1
    {
        public Boolean SaveERP(SendingInfo SendingInfo)
        {
            SqlConnection connection = new SqlConnection(DataAccess.GetConnectionString());
            try
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("insert into LORBERENRezervaceERP (DatumVlozeni,ERP,Jmeno,Prijmeni,Email,Telefon,Poznamka,JeOdeslanaSMS) values (GETDATE(),@ERP,'SMS','Mobil',NULL,@Telefon,'Odeslano pres mobilni telefon',0)", connection))
                {
                    // Uppercasing the decoded identifier matches the uppercase alphabet that the
                    // page's checksum check uses.
                    command.Parameters.AddWithValue("@ERP", DecodeBase64String(SendingInfo.Info).ToUpper());
                    command.Parameters.AddWithValue("@Telefon", DecodeBase64String(SendingInfo.Info2));
                    command.ExecuteNonQuery();
                }

                // A true result means only that the insert ran. Any failure leaves the method as
                // an exception, not as false.
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                connection.Close();
            }
        }

        internal static String DecodeBase64String(String str)
        {
            try
            {
                // Invalid Base64, or a null Info or Info2, raises here before any insert runs.
                byte[] decbuff = Convert.FromBase64String(str);
                return System.Text.Encoding.UTF8.GetString(decbuff);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
