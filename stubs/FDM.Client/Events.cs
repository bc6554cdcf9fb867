// Stand-in for the FDM client library (FDM.Client): the event and result types the plug-in sends and reads.
using System;
using System.Collections.Generic;

namespace FDM.Client
{
    public enum DiscountTypes { LINE, RECEIPT }

    public enum PaymentTypes
    {
        Cash = 1, CashAutomation, ForeignCurrency, EFT, Cheque, Voucher, LuncheonVoucher, SupplierVoucher,
        Coupon, CustomerAccount, LoyaltyCard, HotelCredit, Deposit, Other
    }

    public class DiscountLine
    {
        public DiscountTypes DiscountType { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    public class ProductLine
    {
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string ProductGroupId { get; set; }
        public string ProductGroupName { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>Gross price of the whole line (quantity times unit price), before discounts.</summary>
        public decimal SellingPrice { get; set; }
        public string VatRateId { get; set; }
        public string PrintVatRateId { get; set; }
        public List<DiscountLine> Discounts { get; set; } = new List<DiscountLine>();
    }

    public class PaymentLine
    {
        public PaymentLine(int paymentId, string paymentName, PaymentTypes paymentType, decimal quantity, decimal payAmount)
        {
            PaymentId = paymentId;
            PaymentName = paymentName;
            PaymentType = paymentType;
            Quantity = quantity;
            PayAmount = payAmount;
        }

        public int PaymentId { get; }
        public string PaymentName { get; }
        public PaymentTypes PaymentType { get; }
        public decimal Quantity { get; }
        public decimal PayAmount { get; }
    }

    public class PosEvent
    {
        public int TransactionNumber { get; set; }
        public bool IsRefund { get; set; }
        public bool IsProForma { get; set; }
        public string OperatorId { get; set; }
        public List<ProductLine> Products { get; set; } = new List<ProductLine>();
        public List<PaymentLine> Payments { get; set; } = new List<PaymentLine>();
    }

    public class DrawerInOutEvent
    {
        public string OperatorId { get; set; }
        public decimal Amount { get; set; }
    }

    public class ClockOnOffEvent
    {
        public string OperatorId { get; set; }
        public bool IsClockOn { get; set; }
    }

    public class VatSplit
    {
        public string PrintVatRateId { get; set; }
        public decimal VATRate { get; set; }
        public decimal TaxableAmount { get; set; }
        public decimal VATAmount { get; set; }
    }

    public class SignatureData
    {
        public string PrintPluHash { get; set; }
        public DateTime SignDateTime { get; set; }
        public int TicketNumber { get; set; }
        public int TicketCount { get; set; }
        public string PrintEventType { get; set; }
        public string Signature { get; set; }
        public string FDMSerialNumber { get; set; }
        public string VSCIdentificationNumber { get; set; }
    }

    public class LocalSignResult
    {
        public List<VatSplit> VatSplits { get; set; } = new List<VatSplit>();
        public SignatureData Signature { get; set; }
    }

    /// <summary>A cashier or waiter as the FDM knows them: a Belgian national number.</summary>
    public static class Operator
    {
        public static bool ValidateOperatorId(string operatorId)
        {
            return TryParseSocialSecurityNumber(operatorId, out _);
        }

        /// <summary>
        /// 11 digits (separators allowed); the last two are 97 less the first nine mod 97, or, for births
        /// from 2000, 97 less "2" followed by the first nine mod 97.
        /// </summary>
        public static bool TryParseSocialSecurityNumber(string text, out long number)
        {
            number = 0;
            if (text == null)
                return false;
            var digits = new System.Text.StringBuilder();
            foreach (var c in text)
            {
                if (char.IsDigit(c))
                    digits.Append(c);
                else if (c != '.' && c != '-' && c != ' ')
                    return false;
            }
            if (digits.Length != 11)
                return false;
            var body = long.Parse(digits.ToString(0, 9));
            var check = long.Parse(digits.ToString(9, 2));
            if (check != 97 - body % 97 && check != 97 - (2000000000L + body) % 97)
                return false;
            number = long.Parse(digits.ToString());
            return true;
        }
    }
}
