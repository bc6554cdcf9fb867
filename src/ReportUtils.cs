/*
 * Holds the plain data that ReportParser fills: a ReportData carries the start-of-data values and
 * one DataRecord per data set. Each DataRecord holds its payment and VAT tables, which are nested
 * line lists. Any field whose line is absent from the report keeps its default value.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.BoiteNoire
{
    public enum ReportTypes
    {
        X,
        Z
    }

    public class ReportData
    {
        public readonly List<DataRecord> DataSets = new List<DataRecord>();

        public int DataSetsNumber;
        public int NumberOfRecords;
        public DateTime RequestedDate;
        public DateTime DownloadDate;
        public DateTime DownloadTime;

        /// <summary>
        /// Follows the count read from the start-of-data line, not DataSets. Text with no
        /// start-of-data line gives true, and a declared count of 0 gives true even when data sets
        /// were parsed.
        /// </summary>
        public bool IsEmpty => DataSetsNumber == 0;
    }

    public class DataRecord
    {
        public ReportTypes ReportType;
        public string ZReportNumber;
        public string FiscalModuleProductionNumber;
        public DateTime ReportDate;
        public DateTime ReportTime;
        public string CompanyName;
        public string VatRegistrationNumber;

        /// <summary>
        /// Both tables are created with the record and are never null, so parser handlers write
        /// into them without checks.
        /// </summary>
        public readonly PaymentRecord Payments = new PaymentRecord();
        public readonly VatRecord VatRecords = new VatRecord();

        public string SalesReceiptCountTitle;
        public int SalesReceiptCount;
        public string RefundReceiptCountTitle;
        public int RefundReceiptCount;
    }

    public class PaymentRecord
    {
        public decimal Total;

        public string TotalsTitle;

        public string PaymentTypeColumnTitle;
        public string ValueColumnTitle;

        /// <summary>
        /// One entry per 0031 line, in text order.
        /// </summary>
        public readonly List<PaymentLine> PaymentLines = new List<PaymentLine>();

        public class PaymentLine
        {
            public string Name;
            public string Id;
            public decimal Amount;
        }
    }

    public class VatRecord
    {
        public string TaxableAmountSalesColumnTitle;
        public string TaxableAmountRefundsColumnTitle;
        public string VatColumnTitle;
        public string TotalColumnTitle;
        public decimal TotalTaxableSalesAmount;
        public decimal TotalTaxableRefundsAmount;
        public decimal TotalVatAmount;
        public decimal TotalTaxableAmount;
        public string TotalTitle;
        public readonly List<VatLine> VatLines = new List<VatLine>();

        public class VatLine
        {
            public string VatRate;
            public decimal TaxableSalesAmount;
            public decimal TaxableRefundsAmount;
            public decimal VatAmount;
            public decimal TotalTaxableAmount;
        }
    }
}
