/*
 * Payment types carry explicit values 0 to 14, with Unknown as 0, so the stored numbers stay the
 * same even if members are reordered.
 */
namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
    public enum PaymentTypeEnum
    {
        Unknown = 0,
        Cash = 1,
        CashAutomation = 2,
        ForeignCurrency = 3,
        EFT = 4,
        Cheque = 5,
        Voucher = 6,
        LuncheonVoucher = 7,
        SupplierVoucher = 8,
        Coupon = 9,
        CustomerAccount = 10,
        LoyaltyCard = 11,
        HotelCredit = 12,
        Deposit = 13,
        Other = 14
    }
}
