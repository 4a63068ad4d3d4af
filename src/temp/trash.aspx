<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="trash.aspx.cs" Inherits="LORBEREN.PharmacyReservation.temp.trash" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
