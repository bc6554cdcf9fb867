/*
 * Parses semicolon-separated report text into a ReportData. The first line that starts with the
 * start-of-data code fills the report-wide counts and dates. Each line that starts with the
 * data-set code opens a DataRecord, and that record collects every following line up to the next
 * such header. Inside a data set, each line is routed by its four-character code through the
 * DataSetParsers table to a handler. The handler splits the line on the separator and writes
 * fields into the current record. Unknown codes are skipped, while a malformed line with a known
 * code throws out of ParseReport.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brarovo.Front.Api.BoiteNoire
{
    public static class ReportParser
    {
        /// <summary>
        /// Maps a four-character line code to its handler. Each handler gets the whole line, so
        /// after splitting the code is at index 0 and the n-th field after it is at index n.
        /// </summary>
        private static readonly Dictionary<string, Action<string, DataRecord, CultureInfo>> DataSetParsers;
        /// <summary>
        /// ParseDataSetLine expects this separator immediately after the four-character code.
        /// </summary>
        private const string Separator = ";";

        static ReportParser()
        {
            DataSetParsers = new Dictionary<string, Action<string, DataRecord, CultureInfo>>
            {
                {"0002", ParseCompanyName},
                {"0003", ParseVatRegistrationNumber},
                {"0030", ParsePaymentHeader},
                {"0031", ParsePaymentLine},
                {"0032", ParsePaymentTotals},
                {"0040", ParseVatHeader},
                {"0041", ParseVatLine},
                {"0042", ParseVatTotals},
                {"0060", ParseSalesReceiptCount},
                {"0061", ParseRefundReceiptCount},
            };
        }

        public static ReportData ParseReport(string csvReport, string cultureName)
        {
            var reportData = new ReportData();

            // Used when cultureName is not a known culture, since only CultureNotFoundException is
            // caught below.
            var parseCulture = CultureInfo.CurrentCulture;

            try
            {
                parseCulture = CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                //nop
            }

            // In multiline mode ^ matches at each line start, and . stops before \n but not before
            // \r. A CRLF line therefore keeps its trailing \r, which the Trim below removes. Only
            // the first start-of-data line is read. Without one, the report is returned with
            // DataSetsNumber 0, so IsEmpty is true and DataSets is empty.
            var startOfDataFound = Regex.Match(csvReport, $"^{ReportTypes.StartOfData}{Separator}.*", RegexOptions.Multiline);
            if (!startOfDataFound.Success)
                return reportData;

            ParseStartOfData(startOfDataFound.Value.Trim('\r', '\n'), reportData, parseCulture);

            // Each data-set header starts a segment that runs to the next header, or to the end of
            // the text for the last one. Lines before the first header belong to no data set, and
            // everything after the last header goes to the last data set.
            var dataSetHeaderMatches = Regex.Matches(csvReport, $"^{ReportTypes.DataSet}{Separator}.*", RegexOptions.Multiline);

            foreach (Match match in dataSetHeaderMatches)
            {
                var dataSet = new DataRecord();

                var nextMatch = match.NextMatch();
                // For the text "0001;...\n0031;...\n0001;..." the first segment holds the first
                // two lines. The header line is inside its own segment, but ParseDataSetLine skips
                // it because 0001 has no handler.
                var currentDataContent = nextMatch.Success ? csvReport.Substring(match.Index, nextMatch.Index - match.Index) : csvReport.Substring(match.Index);

                // The record is added before its header is parsed, so DataSets keeps the headers'
                // order in the text.
                reportData.DataSets.Add(dataSet);
                ParseDataSetHeader(match.Value.Trim('\r', '\n'), dataSet, parseCulture);

                // Splitting on both characters and removing empty entries handles LF and CRLF
                // endings alike and drops blank lines.
                var dataSetLines = currentDataContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var dataSetLine in dataSetLines)
                {
                    ParseDataSetLine(dataSetLine, dataSet, parseCulture);
                }
            }

            return reportData;
        }

        private static void ParseDataSetLine(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            // A line too short for a type and separator is skipped. Parse errors in the handlers
            // below are not caught, so one bad line aborts the whole report.
            if (line.Length < 4 + Separator.Length || !(line.Substring(4, Separator.Length) == Separator &&
                DataSetParsers.ContainsKey(line.Substring(0, 4))))
                return;

            // Example: "0031;1;Cash;12,50" is at least five characters long, has ';' at index 4
            // and a registered code, so it is dispatched to ParsePaymentLine.
            var dataSetType = line.Substring(0, 4);

            DataSetParsers[dataSetType](line, dataSet, parseCulture);
        }

        private static void ParseCompanyName(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            // A repeated single-value line overwrites the earlier value, so the last one in the
            // data set wins.
            dataSet.CompanyName = result[1];
        }

        private static void ParseVatRegistrationNumber(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.VatRegistrationNumber = result[1];
        }

        /// <summary>
        /// Header columns are read from index 2 on, so the field right after the code is not
        /// stored.
        /// </summary>
        private static void ParsePaymentHeader(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.Payments.PaymentTypeColumnTitle = result[2];
            dataSet.Payments.ValueColumnTitle = result[3];
        }

        /// <summary>
        /// Each 0031 line appends one payment line in text order, and the line is added to the list
        /// before its fields are parsed.
        /// </summary>
        private static void ParsePaymentLine(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var paymentLine = new PaymentRecord.PaymentLine();
            dataSet.Payments.PaymentLines.Add(paymentLine);
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            paymentLine.Id = result[1];
            paymentLine.Name = result[2];
            // The amount uses the report culture. With fr-FR, "12,50" reads as 12.50. With en-US,
            // the comma is taken as a group separator and the same text gives 1250.
            paymentLine.Amount = decimal.Parse(result[3], parseCulture);
        }

        private static void ParsePaymentTotals(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);
            dataSet.Payments.TotalsTitle = result[1];
            dataSet.Payments.Total = decimal.Parse(result[2], parseCulture);
        }

        /// <summary>
        /// Only fields 3 to 6 are read, and fields 1 and 2 are not stored.
        /// </summary>
        private static void ParseVatHeader(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.VatRecords.TaxableAmountSalesColumnTitle = result[3];
            dataSet.VatRecords.TaxableAmountRefundsColumnTitle = result[4];
            dataSet.VatRecords.VatColumnTitle = result[5];
            dataSet.VatRecords.TotalColumnTitle = result[6];
        }

        /// <summary>
        /// Each 0041 line appends one VAT line. The rate stays text, and fields 2 to 5 are parsed
        /// as amounts with the report culture.
        /// </summary>
        private static void ParseVatLine(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var vatLine = new VatRecord.VatLine();
            dataSet.VatRecords.VatLines.Add(vatLine);
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            vatLine.VatRate = result[1];
            vatLine.TaxableSalesAmount = decimal.Parse(result[2], parseCulture);
            vatLine.TaxableRefundsAmount = decimal.Parse(result[3], parseCulture);
            vatLine.VatAmount = decimal.Parse(result[4], parseCulture);
            vatLine.TotalTaxableAmount = decimal.Parse(result[5], parseCulture);
        }

        private static void ParseVatTotals(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.VatRecords.TotalTitle = result[1];
            dataSet.VatRecords.TotalTaxableSalesAmount = decimal.Parse(result[2], parseCulture);
            dataSet.VatRecords.TotalTaxableRefundsAmount = decimal.Parse(result[3], parseCulture);
            dataSet.VatRecords.TotalVatAmount = decimal.Parse(result[4], parseCulture);
            dataSet.VatRecords.TotalTaxableAmount = decimal.Parse(result[5], parseCulture);
        }

        /// <summary>
        /// int.Parse with a culture uses the default integer style, so a group separator in the
        /// count throws.
        /// </summary>
        private static void ParseSalesReceiptCount(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.SalesReceiptCountTitle = result[1];
            dataSet.SalesReceiptCount = int.Parse(result[2], parseCulture);
        }

        private static void ParseRefundReceiptCount(string line, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = line.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.RefundReceiptCountTitle = result[1];
            dataSet.RefundReceiptCount = int.Parse(result[2], parseCulture);
        }

        /// <summary>
        /// The two counts are parsed with the current culture, not parseCulture. DownloadTime is
        /// parsed as a full DateTime, so a time-only field gets today's date from DateTime.Parse.
        /// </summary>
        private static void ParseStartOfData(string startOfData, ReportData report, CultureInfo parseCulture)
        {
            var result = startOfData.Split(new[] { Separator }, StringSplitOptions.None);

            report.DataSetsNumber = int.Parse(result[1]);
            report.NumberOfRecords = int.Parse(result[2]);
            report.RequestedDate = DateTime.Parse(result[3], parseCulture);
            report.DownloadDate = DateTime.Parse(result[4], parseCulture);
            report.DownloadTime = DateTime.Parse(result[5], parseCulture);
        }

        /// <summary>
        /// Field 2 selects the type: "X" in either case gives X, and any other value gives Z.
        /// Fields 1, 5 and 6 are not read. The enum is named with global:: because inside
        /// ReportParser the name ReportTypes resolves to the nested constants class.
        /// </summary>
        private static void ParseDataSetHeader(string dataSetStr, DataRecord dataSet, CultureInfo parseCulture)
        {
            var result = dataSetStr.Split(new[] { Separator }, StringSplitOptions.None);

            dataSet.ReportType = result[2].Equals("X", StringComparison.InvariantCultureIgnoreCase) ?
                global::Brarovo.Front.Api.BoiteNoire.ReportTypes.X : global::Brarovo.Front.Api.BoiteNoire.ReportTypes.Z;
            dataSet.ZReportNumber = result[3];
            dataSet.FiscalModuleProductionNumber = result[4];
            dataSet.ReportDate = DateTime.Parse(result[7], parseCulture);
            dataSet.ReportTime = DateTime.Parse(result[8], parseCulture);
        }

        /// <summary>
        /// Codes of the two structural lines. They are not in DataSetParsers, so such a line is
        /// skipped when it falls inside a data-set segment.
        /// </summary>
        private static class ReportTypes
        {
            public const string StartOfData = "0000";
            public const string DataSet = "0001";
        }
    }
}
