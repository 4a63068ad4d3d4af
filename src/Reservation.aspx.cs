/*
 * Backs the reservation page, whose static page method validates a submitted identifier and then
 * stores the reservation. The identifier goes through three checks in order: the leading P, a
 * length of 12, and a checksum character. The first check that fails sets the message and skips
 * the rest. Only when all three pass does the method open a SQL connection and insert one row. The
 * outcome is always returned as a WebMethodResult instead of being thrown, so validation failures
 * reach the caller as data.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Diagnostics;
using LORBEREN.PharmacyReservation.Data;

namespace LORBEREN.PharmacyReservation
{
    public partial class Reservation : System.Web.UI.Page
    {
        /// <summary>
        /// Reports the file version of the assembly running this page, read from the assembly file
        /// on disk.
        /// </summary>
        public string version
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                return fileVersionInfo.FileVersion;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Static, so client script can call it as a page method without creating a page instance.
        /// </summary>
        [WebMethod]
        public static WebMethodResult PharmacyReservationSubmit(string tbERP, string tbName, string tbLastname, string tbTelephone, string tbEmail, string tbNote)
        {
            WebMethodResult result = new WebMethodResult();
            bool success = false;
            bool invalidERP = false;
            string message = "";

            // Both null and empty fail here. A non-empty value can never throw in Substring,
            // because the length check comes later.
            if (string.IsNullOrEmpty(tbERP) || tbERP.Substring(0, 1) != "P")
            {
                message = "Identifikátor musí začínat znakem P!";
            }
            else
            {
                // Four characters is too short and gives this message, not the checksum one.
                if (tbERP.Length != 12)
                {
                    message = "Identifikátor musí obsahovat 12 znaků!";
                }
                else
                {
                    // Sums the alphabet positions of the first 11 characters. IndexOf is
                    // case-sensitive, so a lowercase or unknown character counts as -1.
                    int sum = 0;
                    for (int i = 0; i < 11; i++)
                    {
                        sum += "ABCDEFGHIJKLMNOPQRSTUVWX89234567".IndexOf(tbERP[i]);
                    }
                    // The sum modulo 32 must equal the position of the twelfth character. For
                    // example, "PAAAAAAAAAAP" gives 15 + 0 × 10 = 15, and position 15 is 'P', so
                    // it passes.
                    if (sum % 32 != "ABCDEFGHIJKLMNOPQRSTUVWX89234567".IndexOf(tbERP[11]))
                    {
                        message = "Identifikátor je chybný!";
                        // Only a checksum mismatch sets invalidERP. Prefix and length failures
                        // leave it false, which lets the caller tell the cases apart.
                        invalidERP = true;
                    }
                    else
                    {
                        SqlConnection connection = new SqlConnection(DataAccess.GetConnectionString());
                        try
                        {
                            connection.Open();

                            // The insert time comes from the database clock, and the SMS flag
                            // starts at 0.
                            string sql = @"INSERT INTO LORBERENRezervaceERP (DatumVlozeni,
                                                                            ERP,
                                                                            Jmeno,
                                                                            Prijmeni,
                                                                            Email,
                                                                            Telefon,
                                                                            Poznamka,
                                                                            JeOdeslanaSMS) 

                                                                    VALUES (
                                                                            GETDATE(),
                                                                            @ERP,
                                                                            @Jmeno,
                                                                            @Prijmeni,
                                                                            @Email,
                                                                            @Telefon,
                                                                            @Poznamka,
                                                                            0
                                                                     )";

                            using (SqlCommand command = new SqlCommand(sql, connection))
                            {
                                command.Parameters.AddWithValue("@ERP", tbERP);
                                command.Parameters.AddWithValue("@Jmeno", tbName);
                                command.Parameters.AddWithValue("@Prijmeni", tbLastname);
                                command.Parameters.AddWithValue("@Email", tbEmail);
                                command.Parameters.AddWithValue("@Telefon", tbTelephone);                                
                                command.Parameters.AddWithValue("@Poznamka", tbNote);
                                
                                command.ExecuteNonQuery();
                                
                                // Set only after ExecuteNonQuery returns. A database error skips
                                // this line and leaves the method through the catch.
                                success = true;
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        finally
                        {
                            // Runs on both success and exception, so the connection is released
                            // either way.
                            connection.Close();
                        }
                    }
                }
            }

            // When the method reaches this point with success still false, the message holds the
            // reason.
            result.success = success;
            result.invalidERP = invalidERP;
            result.message = message;

            return result;
        }
    }
}
