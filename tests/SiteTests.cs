using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace LORBEREN.PharmacyReservation.Tests
{
    // Runs ./start for the tests that go through the running site, and stops it after them.
    public class Site : IDisposable
    {
        /// <summary>
        /// Four directories up from the test binary's folder, taken as the root that holds start
        /// and run/.
        /// </summary>
        static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        readonly Process start = Process.Start(new ProcessStartInfo(Path.Combine(root, "start")) { UseShellExecute = false });

        public Site()
        {
            // Polls once a second. A WebException on attempts 0 through 119 is swallowed, but the
            // one at i = 120 escapes the filter, so the fixture gives up after about two minutes.
            for (int i = 0; ; i++)
            {
                try
                {
                    Get("temp/trash.aspx");
                    return;
                }
                catch (WebException) when (i < 120)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public static string Get(string path)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
                return web.DownloadString("http://127.0.0.1:8080/" + path);
        }

        public static string Post(string path, string json)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return web.UploadString("http://127.0.0.1:8080/" + path, json);
            }
        }

        // The stand-in's row with this phone number, or null.
        public static object[] Row(string telefon)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(root, "run/Apotheke.db")))
            using (var command = new SqliteCommand("SELECT * FROM LORBERENRezervaceERP WHERE Telefon = @Telefon", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@Telefon", telefon);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    return row;
                }
            }
        }

        public void Dispose()
        {
            // Sends SIGTERM through the kill command and waits for kill itself. It then waits for
            // the start process to exit.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        // DatumVlozeni from the stand-in's clock, JeOdeslanaSMS 0, and the other six columns.
        static void AssertStored(string telefon, params object[] columns)
        {
            object[] row = Site.Row(telefon);
            Assert.NotNull(row);
            // Columns are compared by position, so this depends on the table's column order: 0 is
            // the insert time, 1 to 6 are the given values and 7 is the SMS flag.
            Assert.InRange(Convert.ToDateTime(row[0]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(columns, row.Skip(1).Take(6));
            Assert.Equal(0, Convert.ToInt32(row[7]));
        }

        [Fact]
        public void TrashPageRendersItsForm()
        {
            Assert.Matches("<form [^>]*id=\"form1\"", Site.Get("temp/trash.aspx"));
        }

        [Fact]
        public void ReservationPageShowsTheFieldsAndVersion()
        {
            string page = Site.Get("Reservation.aspx");
            foreach (string id in new[] { "tbERP", "tbName", "tbLastname", "tbTelephone", "tbEmail", "tbNote" })
                Assert.Contains("id=\"" + id + "\"", page);
            Assert.Contains(new Reservation().version, page);
        }

        [Fact]
        public void ReservationIsStored()
        {
            // The tick count gives a phone number no earlier run used, so Row finds this test's
            // row and not an older one.
            string telefon = DateTime.Now.Ticks.ToString();
            string answer = Site.Post("Reservation.aspx/PharmacyReservationSubmit",
                "{\"tbERP\":\"PAAAAAAAAAAP\",\"tbName\":\"Jan\",\"tbLastname\":\"Novák\",\"tbTelephone\":\"" + telefon + "\",\"tbEmail\":\"jan@example.cz\",\"tbNote\":\"Vyzvednu zítra\"}");
            Assert.Contains("\"success\":true", answer);
            AssertStored(telefon, "PAAAAAAAAAAP", "Jan", "Novák", "jan@example.cz", telefon, "Vyzvednu zítra");
        }

        [Fact]
        public void MobileReservationIsStored()
        {
            string telefon = DateTime.Now.Ticks.ToString();
            string answer = Site.Post("Service1.svc/saveerp",
                "{\"SendingInfo\":{\"Info\":\"" + Base64("paaaaaaaaaap") + "\",\"Info2\":\"" + Base64(telefon) + "\"}}");
            Assert.Equal("{\"SaveERPResult\":true}", answer);
            // The lower-case identifier must come back upper-cased, with fixed name and note
            // values and a null e-mail.
            AssertStored(telefon, "PAAAAAAAAAAP", "SMS", "Mobil", DBNull.Value, telefon, "Odeslano pres mobilni telefon");
        }

        [Fact]
        public void MobileReservationThatIsNotBase64StoresNothing()
        {
            string telefon = DateTime.Now.Ticks.ToString();
            // Invalid Base64 must make the service answer with an HTTP error, which WebClient
            // raises as a WebException, and no row may be written.
            Assert.Throws<WebException>(() => Site.Post("Service1.svc/saveerp",
                "{\"SendingInfo\":{\"Info\":\"not Base64!\",\"Info2\":\"" + Base64(telefon) + "\"}}"));
            Assert.Null(Site.Row(telefon));
        }
    }
}
