<%@ Page Language="C#" AutoEventWireup="true" Inherits="SupplierReserve.ReserveManage" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>车辆预约审批</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
