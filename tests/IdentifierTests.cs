/*
 * Checks that PharmacyReservationSubmit refuses malformed identifiers, matching each to its
 * message and to whether invalidERP is set.
 */
using LORBEREN.PharmacyReservation.Data;
using Xunit;

namespace LORBEREN.PharmacyReservation.Tests
{
    public class IdentifierTests
    {
        [Fact]
        public void WrongIdentifiersAreRefusedWithTheirMessage()
        {
            Refused("", "Identifikátor musí začínat znakem P!", false);
            Refused("paaaaaaaaaap", "Identifikátor musí začínat znakem P!", false);
            Refused("PAAAAAAAAAA", "Identifikátor musí obsahovat 12 znaků!", false);
            Refused("PAAAAAAAAAAA", "Identifikátor je chybný!", true);
        }

        /// <summary>
        /// The other fields are fixed valid values, so only the identifier decides the refusal.
        /// Only the last case passes the start and length checks, and only it sets invalidERP.
        /// </summary>
        static void Refused(string erp, string message, bool invalidERP)
        {
            WebMethodResult result = Reservation.PharmacyReservationSubmit(erp, "Jan", "Novák", "603123456", "jan@example.cz", "");
            Assert.False(result.success);
            Assert.Equal(message, result.message);
            Assert.Equal(invalidERP, result.invalidERP);
        }
    }
}
