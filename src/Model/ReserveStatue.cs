/*
 * Review states of a reservation, stored by their integer values.
 */
namespace SupplierReserve.Model
{
    public enum ReserveStatue
    {
        采购部审核中 = 0,

        采购部审核通过 = 1,

        物控部审核通过 = 2,

        采购部驳回申请 = 5,

        物控审驳回申请 = 6
    }
}
