namespace LORBEREN.PharmacyReservation.temp
{
    public partial class trash
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
