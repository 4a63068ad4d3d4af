<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Reservation.aspx.cs" Inherits="LORBEREN.PharmacyReservation.Reservation" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Rezervace eReceptu</title>
</head>
<body>
    <h1>Rezervace eReceptu</h1>
    <p><label>Identifikátor eReceptu <input id="tbERP" /></label></p>
    <p><label>Jméno <input id="tbName" /></label></p>
    <p><label>Příjmení <input id="tbLastname" /></label></p>
    <p><label>Telefon <input id="tbTelephone" /></label></p>
    <p><label>E-mail <input id="tbEmail" /></label></p>
    <p><label>Poznámka <textarea id="tbNote"></textarea></label></p>
    <p><button type="button" onclick="submitReservation()">Odeslat rezervaci</button></p>
    <p id="message"></p>
    <footer>Verze <%= version %></footer>
    <script>
        function submitReservation() {
            var data = {};
            ["tbERP", "tbName", "tbLastname", "tbTelephone", "tbEmail", "tbNote"].forEach(function (id) {
                data[id] = document.getElementById(id).value;
            });
            fetch("Reservation.aspx/PharmacyReservationSubmit", {
                method: "POST",
                headers: { "Content-Type": "application/json; charset=utf-8" },
                body: JSON.stringify(data)
            }).then(function (response) { return response.json(); }).then(function (answer) {
                var result = answer.d;
                document.getElementById("tbERP").style.borderColor = result.invalidERP ? "red" : "";
                document.getElementById("message").textContent = result.success ? "Rezervace byla odeslána. Děkujeme." : result.message;
            });
        }
    </script>
</body>
</html>
