<%@ Page Language="C#" AutoEventWireup="true" Inherits="SupplierReserve.SupplierReserve" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>供应商车辆预约</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
