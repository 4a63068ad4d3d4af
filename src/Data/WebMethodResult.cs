/*
 * Reply from the reservation page method: saved flag, checksum-failure flag and user message.
 */
using System.Data.SqlClient;
using System.Web;

namespace LORBEREN.PharmacyReservation.Data
{
    public class WebMethodResult
    {
        public bool success { get; set; }
        public bool invalidERP { get; set; }
        public string message { get; set; }
    }
}
