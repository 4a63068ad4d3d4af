/*
 * Code-behind for a page whose load handler does nothing. Its only control is the form declared in
 * the designer file.
 */
using LORBEREN.PharmacyReservation.Data;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LORBEREN.PharmacyReservation.temp
{
    public partial class trash : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            

        }
    }
}
