/*
 * Checks, one at a time, the building blocks the jobs rest on: report parsing, receipt layout,
 * cash rounding, payment normalization, tax settings and the order storage. Layout and Paid build
 * inputs by hand and pass them straight to the helpers. The storage tests open a Front without the
 * device and run inside the main terminal's domain, where OrderStorage keeps its database.
 * DatabasePath and Execute reach that same SQLite file underneath the storage, so tests can create
 * an old schema or age rows directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.BoiteNoire;
using Brarovo.Front.Api.BoiteNoire.Extensions;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Host;
using FDM.Client;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ReportParser_ReadsEveryDataSetInTheReportCulture()
        {
            // Each line starts with a four-digit record code. The leading junk line and the
            // unknown 0099 line are expected to be skipped. Amounts use decimal commas and dates
            // are day-first, as the culture passed below requires.
            const string report = "junk\r\n0000;2;20;14/12/2026;14/12/2026;09:30:00\r\n"
                + "0001;1;x;0;BFM1;POS;;14/12/2026;09:30:00\r\n0002;Bistro\r\n0003;BE01\r\n0030;;Payment;Amount\r\n0031;1;Cash;12,50\r\n0031;4;Card;7,00\r\n"
                + "0032;Total;19,50\r\n0040;;;Sales;Refunds;VAT;Total\r\n0041;A 21%;10,00;2,00;1,68;8,00\r\n0042;Total;10,00;2,00;1,68;8,00\r\n0099;skipped\r\n"
                + "0060;Sales receipts;3\r\n0061;Refund receipts;1\r\n"
                + "0001;2;Z;5;BFM1;POS;;15/12/2026;23:59:00\r\n0060;Sales receipts;0\r\n";
            // The culture controls how "12,50" and the day-first dates are read.
            var data = ReportParser.ParseReport(report, "fr-BE");

            Assert.False(data.IsEmpty);
            Assert.Equal(new DateTime(2026, 12, 14), data.RequestedDate);
            var x = data.DataSets[0];
            Assert.Equal(ReportTypes.X, x.ReportType);
            Assert.Equal("Bistro BE01", x.CompanyName + " " + x.VatRegistrationNumber);
            Assert.Equal(new[] { "1 Cash 12.50", "4 Card 7.00" }, x.Payments.PaymentLines.Select(line => $"{line.Id} {line.Name} {line.Amount:0.00}"));
            Assert.Equal(19.50m, x.Payments.Total);
            // The VAT row's four amounts come from the 0041 record; the 0042 total feeds
            // TotalTaxableAmount.
            Assert.Equal("A 21% 10 2 1.68 8", x.VatRecords.VatLines.Select(line => $"{line.VatRate} {line.TaxableSalesAmount:0.##} {line.TaxableRefundsAmount:0.##} {line.VatAmount:0.##} {line.TotalTaxableAmount:0.##}").Single());
            Assert.Equal(8m, x.VatRecords.TotalTaxableAmount);
            Assert.Equal("3 1", x.SalesReceiptCount + " " + x.RefundReceiptCount);

            var z = data.DataSets[1];
            // A second 0001 record starts a new data set. Here it is a Z report numbered 5, and
            // its own 0060 record gives zero sales receipts.
            Assert.Equal("Z 5 0", $"{z.ReportType} {z.ZReportNumber} {z.SalesReceiptCount}");
            // Only the time of day is compared for the report time.
            Assert.Equal(new DateTime(2026, 12, 15, 23, 59, 0).TimeOfDay, z.ReportTime.TimeOfDay);
            Assert.Empty(z.Payments.PaymentLines);

            // A text holding only a data-set header is expected to parse as empty.
            Assert.True(ReportParser.ParseReport("0001;1;X;0;BFM1;POS;;14/12/2026;09:30:00", "fr-BE").IsEmpty);
        }

        [Fact]
        public void ReceiptLayout_DiscountsTotalsVatTableAndControlData()
        {
            using (var front = new Front())
            {
                var receipt = front.OnMain(() => Layout(isFiscal: true, isRefund: false, signature: "SIG"));
                Assert.Contains("<center><f1>VAT RECEIPT</f1></center>", receipt);
                Assert.Contains("<pair left=\"2 x Pizza\" right=\"25.00 B\" />", receipt);
                Assert.Contains("<pair left=\"Discount\" right=\"-2.00 B\" />", receipt);
                Assert.Contains("<pair left=\"Receipt discount\" right=\"-1.00 B\" />", receipt);
                // Wine has no discounts, so no zero discount row may be printed for rate A.
                Assert.DoesNotContain("<pair left=\"Discount\" right=\"-0.00 A\" />", receipt);
                // Total 28.00 = pizza 25 + wine 6 − line discount 2 − receipt discount 1.
                Assert.Contains("<pair left=\"Total\" right=\"28.00\" />", receipt);
                // The VAT table total is summed from the sign result's splits, not the product
                // lines: 4.96 + 21.11 = 26.07 taxable, 1.04 + 2.89 = 3.93 VAT, 30.00 overall.
                Assert.Contains("<ct>TOTAL</ct><ct>26.07</ct><ct>3.93</ct><ct>30.00</ct>", receipt);
                Assert.Contains("<right>SIG</right>", receipt);
                Assert.Contains("<pair left=\"Ticket counter\" right=\"3/7 NS\" />", receipt);

                // Without a signature, the refund prints no signature block.
                var refund = front.OnMain(() => Layout(isFiscal: true, isRefund: true, signature: null));
                Assert.Contains("<f1>REFUND</f1>", refund);
                Assert.DoesNotContain("Ticket signature", refund);

                // A non-fiscal layout prints the BILL title even when the event is marked as a
                // refund.
                var bill = front.OnMain(() => Layout(isFiscal: false, isRefund: true, signature: "SIG"));
                Assert.Contains("<f1>BILL</f1>", bill);
            }
        }

        private static string Layout(bool isFiscal, bool isRefund, string signature)
        {
            var posEvent = new PosEvent { IsRefund = isRefund, TransactionNumber = 12 };
            // SellingPrice is the line total, 25 for two pizzas. The line discount and the receipt
            // discount are printed as separate rows.
            posEvent.Products.Add(new ProductLine { ProductName = "Pizza", Quantity = 2, SellingPrice = 25, PrintVatRateId = "B",
                Discounts = { new DiscountLine { DiscountType = DiscountTypes.LINE, DiscountAmount = 2 }, new DiscountLine { DiscountType = DiscountTypes.RECEIPT, DiscountAmount = 1 } } });
            posEvent.Products.Add(new ProductLine { ProductName = "Wine", Quantity = 1, SellingPrice = 6, PrintVatRateId = "A" });
            posEvent.Payments.Add(new PaymentLine(1, "Cash", PaymentTypes.Cash, 1, 28));
            var signResult = new LocalSignResult
            {
                VatSplits = { new VatSplit { PrintVatRateId = "A", VATRate = 21, TaxableAmount = 4.96m, VATAmount = 1.04m }, new VatSplit { PrintVatRateId = "B", VATRate = 12, TaxableAmount = 21.11m, VATAmount = 2.89m } },
                Signature = new SignatureData { Signature = signature, TicketNumber = 3, TicketCount = 7, PrintEventType = "NS" }
            };
            // The cheque data is built from the event, and the sign result is handed in
            // separately, so printed totals and the VAT table can differ.
            var chequeData = PrintDocumentGenerator.CreateChequeData(posEvent, "Marc", null);
            // Elements are serialized without formatting so the tests can match attribute text as
            // plain substrings.
            return string.Concat(PrintDocumentGenerator.GenerateReceiptDocElements(chequeData, signResult, new PosInfo("BNS1"), isFiscal)
                .Select(element => element.ToString(SaveOptions.DisableFormatting)));
        }

        [Fact]
        public void BelgianRounding_RoundsTheCashPartToFiveCents()
        {
            // Cash 12.37 rounds to 12.35 (−0.02); 12.38 rounds to 12.40 (+0.02); 12.40 needs
            // nothing.
            Assert.Equal(-0.02m, RoundingHelpers.CalculateBelgianRounding(Paid(12.37m, (PaymentTypeKind.Cash, 12.37m, false))));
            Assert.Equal(0.02m, RoundingHelpers.CalculateBelgianRounding(Paid(12.38m, (PaymentTypeKind.Cash, 12.38m, false))));
            Assert.Equal(0m, RoundingHelpers.CalculateBelgianRounding(Paid(12.40m, (PaymentTypeKind.Cash, 12.40m, false))));
            // Other payments, cash prepayments included, are taken off before the cash part is rounded.
            Assert.Equal(-0.01m, RoundingHelpers.CalculateBelgianRounding(Paid(12.37m, (PaymentTypeKind.Other, 2.01m, false), (PaymentTypeKind.Cash, 5m, true), (PaymentTypeKind.Cash, 5m, false))));
            // With part of the amount paid by card, no rounding is expected.
            Assert.Equal(0m, RoundingHelpers.CalculateBelgianRounding(Paid(12.37m, (PaymentTypeKind.Card, 2m, false), (PaymentTypeKind.Cash, 10.37m, false))));
            // A 0.03 cash order is expected to be left unrounded, and
            // IsCorrectlyRoundedCashPayment below accepts 0.03 as well.
            Assert.Equal(0m, RoundingHelpers.CalculateBelgianRounding(Paid(0.03m, (PaymentTypeKind.Cash, 0.03m, false))));
            Assert.Equal(0m, RoundingHelpers.CalculateBelgianRounding(Paid(12.37m, (PaymentTypeKind.Other, 12.37m, false))));

            Assert.True(RoundingHelpers.IsCorrectlyRoundedCashPayment(1.25m));
            Assert.False(RoundingHelpers.IsCorrectlyRoundedCashPayment(1.27m));
            Assert.True(RoundingHelpers.IsCorrectlyRoundedCashPayment(0.03m));
        }

        /// <summary>
        /// Builds an order whose only item costs sum, then attaches the given payments.
        /// </summary>
        private static Order Paid(decimal sum, params (PaymentTypeKind kind, decimal sum, bool isPrepay)[] payments)
        {
            var order = new Order { Items = { new OrderItem { Product = new Product(), Amount = 1, Price = sum } } };
            // Each tuple becomes one payment; only the kind, sum and prepay flag are set.
            order.Payments.AddRange(payments.Select(payment => new PaymentItem { Type = new PaymentType { Kind = payment.kind }, Sum = payment.sum, IsPrepay = payment.isPrepay }));
            return order;
        }

        [Fact]
        public void Payments_NormalizedAndBalancedByARoundingLine()
        {
            // Two cash lines with id 1 and different names and counts are part of the input, as
            // are a voucher and a coupon.
            var lines = new[]
            {
                new PaymentLine(4, "Card", PaymentTypes.EFT, 1, 5),
                new PaymentLine(1, "Cash", PaymentTypes.Cash, 1, 10),
                new PaymentLine(6, "Voucher", PaymentTypes.Voucher, 1, 2),
                new PaymentLine(1, "Cash again", PaymentTypes.Cash, 2, 3.35m),
                new PaymentLine(9, "Coupon", PaymentTypes.Coupon, 1, 1),
            }.Normalize().ToList();
            // The two cash lines are merged: 10 + 3.35 = 13.35 under the first line's name. The
            // expected order is voucher, cash, card, coupon.
            Assert.Equal(new[] { "6 2", "1 13.35", "4 5", "9 1" }, lines.Select(line => $"{line.PaymentId} {line.PayAmount}"));
            Assert.Equal("Cash", lines[1].PaymentName);

            // Paid 21.35 for products of 21.36 after discounts.
            lines.AddRoundingPayment(new[] { new ProductLine { SellingPrice = 21.38m, Discounts = { new DiscountLine { DiscountAmount = 0.02m } } } });
            // Products are 21.38 − 0.02 = 21.36 and the payments 2 + 13.35 + 5 + 1 = 21.35. The
            // rounding line takes the last payment type id, 14, with −0.01.
            Assert.Equal("14 Other -0.01", $"{lines[4].PaymentId} {lines[4].PaymentType} {lines[4].PayAmount}");
        }

        [Fact]
        public void Settings_VatRatesFromTheVatSettings()
        {
            var settings = (CashRegisterSettings)new BoiteNoireFactory().DefaultDeviceSettings;
            // VatB is changed and VatC cleared, so the test sees how a missing value is read.
            settings.Settings.OfType<DeviceNumberSetting>().Single(setting => setting.Name == "VatB").Value = 9;
            settings.Settings.OfType<DeviceNumberSetting>().Single(setting => setting.Name == "VatC").Value = null;
            // Select is deferred, but the rates below are enumerated only after the values are set
            // back. Expecting B 9 therefore shows the tax items are built from the values when
            // BoiteNoireSettings is constructed.
            var rates = new BoiteNoireSettings(settings).FiscalRegisterTaxItems.Select(item => $"{item.TaxId} {item.TaxPercent}");
            // Sets the defaults back, since DefaultDeviceSettings might be shared with other
            // tests.
            settings.Settings.OfType<DeviceNumberSetting>().Single(setting => setting.Name == "VatB").Value = 12;
            settings.Settings.OfType<DeviceNumberSetting>().Single(setting => setting.Name == "VatC").Value = 6;
            // A cleared rate reads as 0.
            Assert.Equal(new[] { "A 21", "B 9", "C 0", "D 0" }, rates);

            // Dropping the fourth tax item is expected to make the settings constructor throw.
            settings.FiscalRegisterTaxItems = settings.FiscalRegisterTaxItems.Take(3).ToList();
            Assert.Throws<InvalidOperationException>(() => new BoiteNoireSettings(settings));
        }

        [Fact]
        public void Storage_MigratesAnOldDatabase()
        {
            using (var front = new Front(startDevice: false))
                Assert.Equal("BraratroOrderId, Id, State, Order | Open: P1 2", front.OnMain(() =>
                {
                    // Creates the older Orders table with counter and total columns before
                    // OrderStorage first opens the file.
                    Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
                    using (var connection = new SqliteConnection("Data Source=" + DatabasePath))
                    {
                        connection.Open();
                        Execute(connection, "CREATE TABLE [Orders]([BraratroOrderId] UniqueIdentifier NOT NULL, [Id] UniqueIdentifier NOT NULL, [State] Int NOT NULL, "
                            + "[ItemsCounter] Int NOT NULL, [PaymentsCounter] Int NOT NULL, [TotalSum] Money NOT NULL, CONSTRAINT [PK_Orders] PRIMARY KEY ([BraratroOrderId]))");
                    }
                    // The first write through OrderStorage runs on the older table. The expected
                    // columns show the counter and total columns gone and an Order column added,
                    // with the stored order readable again.
                    var storage = new OrderStorage();
                    var order = new DecomposedOrder(Guid.NewGuid(), 25);
                    order.Sales.Add(new DecomposedSaleLine("P1", "Pizza", 2, 12.5m));
                    storage.UpdateOrder(order.BraratroOrderId, order, OrderStateEntityItem.OrderState.Open);
                    var state = storage.GetOrderState(order.BraratroOrderId);
                    using (var connection = new SqliteConnection("Data Source=" + DatabasePath))
                    {
                        connection.Open();
                        var columns = new List<string>();
                        using (var reader = new SqliteCommand("PRAGMA table_info(Orders)", connection).ExecuteReader())
                            while (reader.Read())
                                columns.Add(reader.GetString(1));
                        return string.Join(", ", columns) + $" | {state.State}: " + string.Join(", ", state.Order.Sales.Select(line => $"{line.ProductCode} {line.Quantity:0.##}"));
                    }
                }));
        }

        [Fact]
        public void Storage_KeepsAndGivesBackWhatTheDeviceStores()
        {
            using (var front = new Front(startDevice: false))
                Assert.Equal(new[]
                {
                    "Finished Open", "removed: True",
                    "PosEvent PosEventProForma CashInOut ClockOnOffEvent, then empty: True",
                    "blocked: 1 then 0", "closing: 7 then True", "prepaid: R2", "kept: Kept"
                }, front.OnMain(() =>
                {
                    var storage = new OrderStorage();
                    var results = new List<string>();
                    Guid first = Guid.NewGuid(), second = Guid.NewGuid();
                    // Two orders are stored open; only the first is marked finished, so removing
                    // finished orders leaves the second.
                    storage.UpdateOrder(first, new DecomposedOrder(first, 1), OrderStateEntityItem.OrderState.Open);
                    storage.UpdateOrder(second, new DecomposedOrder(second, 2), OrderStateEntityItem.OrderState.Open);
                    storage.UpdateOrderState(first, OrderStateEntityItem.OrderState.Finished);
                    results.Add(storage.GetOrderState(first).State + " " + storage.GetOrderState(second).State);
                    storage.RemoveFinishedOrders();
                    results.Add("removed: " + (storage.GetOrderState(first) == null && storage.GetOrderState(second) != null));

                    // Five operations are cached, but the expected list holds four type names,
                    // read back in caching order.
                    storage.CacheOperation(new DoChequeData { PosEvent = new PosEvent() });
                    storage.CacheOperation(new PosEvent());
                    storage.CacheOperation(new DrawerInOutEvent());
                    storage.CacheOperation(new ClockOnOffEvent());
                    storage.CacheOperation(new PaymentData());
                    var types = new List<string>();
                    // Reads the head of the queue and removes it by id until the queue is empty.
                    for (var operation = storage.GetFirstCachedOperation(); operation != null; operation = storage.GetFirstCachedOperation())
                    {
                        types.Add(operation.OperationType.ToString());
                        storage.RemoveCachedOperation(operation.Id);
                    }
                    results.Add(string.Join(" ", types) + ", then empty: " + !storage.ContainsCachedOperations());

                    // The terminal is added twice, and the list is expected to hold it once.
                    storage.AddBlockedTerminal(first);
                    storage.AddBlockedTerminal(first);
                    var blocked = storage.GetBlockedTerminalsList().Count;
                    storage.RemoveBlockedTerminal(first);
                    results.Add($"blocked: {blocked} then {storage.GetBlockedTerminalsList().Count}");

                    // The closing state round-trips its events; after removal, the getter returns
                    // null.
                    storage.UpdateClosingOrderState(second, new List<ExtendedPosEvent> { new ExtendedPosEvent { PosEvent = new PosEvent { TransactionNumber = 7 } } });
                    var closing = storage.GetClosingOrderState(second).Single().PosEvent.TransactionNumber;
                    storage.RemoveClosingOrderState(second);
                    results.Add($"closing: {closing} then {storage.GetClosingOrderState(second) == null}");

                    Guid prepayment = Guid.NewGuid(), old = Guid.NewGuid(), kept = Guid.NewGuid();
                    // A second write for the same prepayment id replaces the first, so only R2
                    // remains.
                    storage.UpdatePrepaymentData(second, new PrepaymentInfo(prepayment, "Prepaid", "R1"));
                    storage.UpdatePrepaymentData(second, new PrepaymentInfo(prepayment, "Prepaid", "R2"));
                    results.Add("prepaid: " + string.Join(" ", storage.GetPrepaymentRegisterId(second).Select(info => info.PrepaymentRegisterId)));

                    storage.UpdatePrepaymentData(first, new PrepaymentInfo(old, "Old", "R3"));
                    storage.UpdatePrepaymentData(first, new PrepaymentInfo(kept, "Kept", "R4"));
                    using (var connection = new SqliteConnection("Data Source=" + DatabasePath))
                    {
                        connection.Open();
                        // Ages the rows in the database directly. "Old" goes back three days and
                        // "Kept" two days and 23 hours.
                        Execute(connection, "UPDATE PrepaymentData SET UpdateDateTime = @p0 WHERE ProductName = 'Old'", DateTime.Now.AddDays(-3));
                        Execute(connection, "UPDATE PrepaymentData SET UpdateDateTime = @p0 WHERE ProductName = 'Kept'", DateTime.Now.AddDays(-2).AddHours(-23));
                    }
                    // With a two-day limit, the test expects only the three-day-old row to go.
                    storage.RemoveOldPrepaymentData(2);
                    results.Add("kept: " + string.Join(" ", storage.GetPrepaymentRegisterId(first).Select(info => info.ProductName)));
                    return results.ToArray();
                }));
        }

        /// <summary>
        /// Same path as the storage's database file, so raw SQL here sees the rows OrderStorage
        /// writes.
        /// </summary>
        private static string DatabasePath =>
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Brarovo.Front.Api.BoiteNoire", "OrderStorage.sdf");

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = new SqliteCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
