<%@ WebHandler Language="C#" Class="SupplierReserve.ReserveHandler" %>
