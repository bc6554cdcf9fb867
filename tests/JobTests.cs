/*
 * Drives the example host end to end through the Front harness: each test sends text commands to
 * the main and waiter terminals, then checks the collected terminal output and the events the
 * device received. Received and State read the device's event list and the order storage, so the
 * tests call them through OnMain, inside the main terminal's domain. The static deletionRefused
 * flag outlives each call, so the subscriber that tests it refuses every second deletion. Resource
 * reads the plugin's own message texts, so the error assertions match the text the plugin prints
 * in the current UI culture.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.BoiteNoire;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Host;
using Example;
using FDM.Client;
using Xunit;

namespace Tests
{
    /// <summary>One test a job, started from the example host.</summary>
    public class JobTests
    {
        /// <summary>
        /// Login commands take a number, a name and an 11-digit number. That last number comes back
        /// as the operator id in the received events, as in "sale 85073003328 ...".
        /// </summary>
        private const string Marc = "main login 1 Marc 85073003328";
        private const string Anna = "waiter login 2 Anna 90020212372";

        /// <summary>
        /// Flipped on every deletion attempt by the subscriber in
        /// OrderChanges_RegisteredAsProFormaOfTheChangedLines. Because it starts false, the first
        /// attempt is refused and the next goes through.
        /// </summary>
        private static bool deletionRefused;

        /// <summary>
        /// Single throws unless exactly one order carries the number. Tests call this right after
        /// creating orders, so numbers stay unique within one Front.
        /// </summary>
        internal static IOrder Order(int number) => TerminalAgent.Current.GetOrders(true, true).Single(order => order.Number == number);

        /// <summary>
        /// A fresh OrderStorage on each access. It is used only inside OnMain here, where the
        /// storage lives.
        /// </summary>
        internal static OrderStorage Storage => new OrderStorage();

        /// <summary>
        /// Formats one received device event as a short line that the tests compare as a whole;
        /// unknown event types give null.
        /// </summary>
        internal static string Received(int index)
        {
            var received = FdmDevice.Instance.Received;
            // Wraps negative indexes from the end: with 5 events, -1 gives (−1+5)%5 = 4, the last,
            // and -2 gives 3. Non-negative indexes below the count count from the start.
            switch (received[(index + received.Count) % received.Count])
            {
                case PosEvent posEvent:
                    // Pro forma is checked before refund, so a pro forma refund reads as "pro
                    // forma". Quantities drop trailing zeros ("2", "-1") and prices always show
                    // two decimals.
                    return (posEvent.IsProForma ? "pro forma " : posEvent.IsRefund ? "refund " : "sale ") + posEvent.OperatorId + " "
                        + string.Join(", ", posEvent.Products.Select(line => $"{line.ProductId} {line.Quantity:0.##} {line.SellingPrice:0.00} {line.VatRateId}"));
                case DrawerInOutEvent drawer:
                    return $"drawer {drawer.OperatorId} {drawer.Amount:0.00}";
                case ClockOnOffEvent clock:
                    return $"clock {clock.OperatorId} {clock.IsClockOn}";
                default:
                    return null;
            }
        }

        [Fact]
        public void PluginStart_RefusesRegistrationsByLicenceAndRunsWaiterOperations()
        {
            using (var front = new Front(startDevice: false))
            {
                // With the device not started, the empty Do only collects the start-up log of both
                // terminals.
                var output = front.Do();
                Assert.Contains("main> [warn] Module 21039918 is not licensed: cash register factory", output);
                Assert.Contains("waiter> [info] Waiter terminalId", output);
                Assert.Contains("waiter> [warn] Module 21039918 is not licensed: custom rounding handler", output);
            }
        }

        [Fact]
        public void DeviceSetup_DefaultSettingsAndStart()
        {
            // The defaults are expected to hold nine named settings, payment type ids 1 to 14, and
            // the rates A 21, B 12, C 6 and D 0. Later tests rely on these ids and rates.
            var defaults = (CashRegisterSettings)new BoiteNoireFactory().DefaultDeviceSettings;
            Assert.Equal(new[] { "Culture", "FdmKey", "Language", "PassPhrase", "PosSerial", "VatA", "VatB", "VatC", "VatD" },
                defaults.Settings.Select(setting => setting.Name).OrderBy(name => name));
            Assert.Equal(Enumerable.Range(1, 14), defaults.FiscalRegisterPaymentTypes.Select(type => type.Id));
            Assert.Equal(new[] { "A 21", "B 12", "C 6", "D 0" }, defaults.FiscalRegisterTaxItems.Select(item => $"{item.TaxId} {item.TaxPercent}"));

            using (var front = new Front())
            {
                Assert.Contains("waiter> STATUS BAR: BNS0012345*", front.Do());
                // Starting the device writes its config file under main/config, named after
                // MainDevice.DeviceId, and creates the order database under main/data.
                Assert.True(File.Exists(Path.Combine(front.RunDirectory, "main", "config", MainDevice.DeviceId + ".config")));
                Assert.True(File.Exists(Path.Combine(front.RunDirectory, "main", "data", "Brarovo.Front.Api.BoiteNoire", "OrderStorage.sdf")));
            }
        }

        [Fact]
        public void WaiterStatusBar_RetriesUntilTheMainTerminalAnswers()
        {
            using (var front = new Front(startDevice: false))
            {
                // Before the device starts, the waiter's status request fails. Once the device is
                // up, nothing shows until the clock is advanced with "wait 11", so the waiter only
                // retries on its timer.
                Assert.Contains("GetTerminalInfo is not registered", front.Do());
                front.Host.StartDevice();
                Assert.DoesNotContain("STATUS BAR", front.Do());
                Assert.Contains("waiter> STATUS BAR: BNS0012345*", front.Do("wait 11"));
            }
        }

        [Fact]
        public void OrderChanges_RegisteredAsProFormaOfTheChangedLines()
        {
            using (var front = new Front())
            {
                // Leaving the edit session registers the added lines. The received pro forma
                // carries line totals: 2 × 12.50 = 25.00 for the pizza.
                var output = front.Do(Marc, Anna, "waiter order 7", "waiter add 1 P1 Pizza 2 12.50 B", "waiter add 1 W1 Wine 1 24 A", "waiter leave");
                Assert.Contains("main> [info] Order #1: 2 changed line(s) registered", output);
                Assert.Equal("pro forma 90020212372 P1 2 25.00 B, W1 1 24.00 A", front.OnMain(() => Received(-1)));

                Assert.Contains("main> [info] Order #1: 1 changed line(s) registered", front.Do("waiter remove 1 W1", "waiter leave"));
                // Removing the wine registers only that line, with negated quantity and total: -1
                // and -24.00.
                Assert.Equal("pro forma 90020212372 W1 -1 -24.00 A", front.OnMain(() => Received(-1)));

                // A move outside the edit session changes no line.
                Assert.DoesNotContain("changed line", front.Do("waiter move 1 8"));

                // Changes on the main terminal itself.
                Assert.Contains("main> [info] Order #2: 1 changed line(s) registered", front.Do("main order 3", "main add 2 S1 Soup 1 6.40 C"));

                // A deletion refused by another plug-in can be tried again.
                front.Restaurant.Waiter.Execute(() => Brarovo.Front.Api.PluginContext.Notifications.BeforeDeleteOrder.Subscribe(_ =>
                {
                    // The assignment flips the flag and tests the new value: the first call sets
                    // true and throws, the second sets false and lets the deletion through.
                    if (deletionRefused = !deletionRefused)
                        throw new OperationCanceledException("refused");
                }) != null);
                // The refused deletion surfaces as the exception out of Do. The retry must still
                // register the deleted pizza line as a negative pro forma.
                Assert.Throws<OperationCanceledException>(() => front.Do("waiter delete 1"));
                Assert.Contains("main> [info] Order #1: 1 changed line(s) registered", front.Do("waiter delete 1"));
                Assert.Equal("pro forma 90020212372 P1 -2 -25.00 B", front.OnMain(() => Received(-1)));
                // After deletion, order 1 is expected to be finished with no lines left, while
                // order 2 stays open with its soup.
                Assert.Equal("Finished: |Open: S1 1", front.OnMain(() => State(1) + "|" + State(2)));
            }
        }

        [Fact]
        public void OrderChanges_UnsentOrdersAfterOneChangedElsewhereAreSentAtFirstLogin()
        {
            // Built without Front so orders can be saved before any terminal starts. Order 1 is
            // attributed to terminal 0 and order 2 to terminal 1.
            var restaurant = new Restaurant(Path.Combine(Path.GetTempPath(), "boitenoire-tests", Guid.NewGuid().ToString("N"))) { Echo = false };
            var product = new Product { Number = "P1", Name = "Pizza", TaxId = "B" };
            restaurant.SaveOrder(new Order { Number = 1, Items = { new OrderItem { Product = product, Amount = 1, Price = 10 } } }, restaurant.Group.Terminals[0].Id, EntityEventType.Created);
            restaurant.SaveOrder(new Order { Number = 2, Items = { new OrderItem { Product = product, Amount = 3, Price = 10 } } }, restaurant.Group.Terminals[1].Id, EntityEventType.Created);
            var pluginType = typeof(BoiteNoirePlugin).AssemblyQualifiedName;
            // Only the first terminal starts the device. The second one just logs a user in, and
            // that first login is what triggers sending the unsent orders.
            restaurant.StartTerminal(restaurant.Group.Terminals[0], pluginType).Create<MainDevice>().Start("BNS0012345", "key", "phrase", "en", "fr-BE");
            restaurant.StartTerminal(restaurant.Group.Terminals[1], pluginType).Login(new User { Name = "Anna", InsuranceNumber = "90020212372" });

            var output = string.Join("\n", restaurant.TakeOutput());
            Assert.Contains("main> [info] Order #2: 1 changed line(s) registered", output);
            // Only order 2, the one saved from the other terminal, is expected to be registered;
            // order 1 produces no line at all.
            Assert.DoesNotContain("Order #1:", output);
            restaurant.Stop();
        }

        [Fact]
        public void Bill_PrintedWithSignedDataOnBothTerminals_CancelledWithoutIt()
        {
            using (var front = new Front())
            {
                front.Do(Marc, Anna, "waiter order 7", "waiter add 1 P1 Pizza 2 12.50 B", "waiter leave");
                var waiterBill = front.Do("waiter bill 1");
                // A bill on the waiter shows its ticket counter; the later bill on the main
                // terminal continues the counter to 3/3.
                Assert.Contains(" 2/2 PS", waiterBill);
                // The VAT row for B is derived from the 25.00 total: 25.00 / 1.12 ≈ 22.32 taxable
                // and 2.68 VAT.
                Assert.Contains("waiter> |B 12.0% 22.32 2.68 25.00", waiterBill);
                Assert.Contains("waiter> | BILL #1", waiterBill);
                Assert.Contains("main> |Ticket counter 3/3 PS", front.Do("main bill 1"));

                // With the device unreachable, both terminals cancel the bill instead of printing
                // it.
                var cancelled = front.Do("fdm off", "waiter bill 1", "main bill 1");
                Assert.Contains("waiter> BILL CANCELLED: ", cancelled);
                Assert.Contains("main> BILL CANCELLED: ", cancelled);
                Assert.DoesNotContain("BILL #1", cancelled);

                // Another plug-in refuses the bill after the check: a reprint of another order gets that order's data.
                front.OnMain(() => Brarovo.Front.Api.PluginContext.Notifications.BeforeOrderBill.Subscribe(bill => throw new OperationCanceledException("refused")) != null);
                // The refusing subscriber on BeforeOrderBill makes the main bill of order 1 fail
                // after the check has run.
                front.Do("fdm on", "main order 3", "main add 2 S1 Soup 1 6.40 C", "main bill 1");
                // Bills order 2 with check: false. The reprint must carry order 2's soup, not the
                // pizza data from the refused order 1.
                front.Restaurant.Main.Bill(2, check: false);
                var reprint = front.Do();
                Assert.Contains("main> |1 x Soup 6.40 C", reprint);
                Assert.DoesNotContain("Pizza", reprint);
            }
        }

        [Fact]
        public void Receipt_SignedPrintedAndOrderFinished_WrongInputRefused()
        {
            using (var front = new Front())
            {
                // Order 2 gets a cake under tax E, which the default settings do not define.
                front.Do(Marc, "main order 3", "main add 1 S1 Soup 1 6.37 C", "main order 4", "main add 2 W1 Wine 1 10 A", "main add 2 X1 Cake 1 3 E");
                // Three bad payments. 6.37 in cash is not a five-cent amount (6.37 rounds to 6.35,
                // off by 0.02). Payment type 99 is outside ids 1–14. Order 2 holds tax E.
                var refused = front.Do("main pay 1 1:6.37", "main pay 1 99", "main pay 2 1");
                Assert.Contains("main> ERROR: " + Resource("IncorrectCashSumRounding").Replace("{0}", "0.02"), refused);
                Assert.Contains("main> ERROR: " + Resource("PaymentTypeWithIdNotFound"), refused);
                Assert.Contains("main> ERROR: " + Resource("VatWithIdNotFound"), refused);
                Assert.DoesNotContain("VAT RECEIPT", refused);

                var receipt = front.Do("main pay 1 1");
                Assert.Contains("main> | VAT RECEIPT", receipt);
                // Cash is paid rounded, 6.37 → 6.35, while the VAT row keeps the exact 6.37: 6.37
                // / 1.06 ≈ 6.01 taxable plus 0.36 VAT.
                Assert.Contains("main> |Cash 6.35", receipt);
                Assert.Contains("main> |C 6% 6.01 0.36 6.37", receipt);
                Assert.Contains("main> |Ticket counter 1/3 NS", receipt);
                // The sale sent to the device carries the unrounded price and the operator id from
                // the login.
                Assert.Equal("sale 85073003328 S1 1 6.37 C", front.OnMain(() => Received(-1)));
                Assert.Equal("Finished: S1 1", front.OnMain(() => State(1)));

                // Payment type 4 with "refund" prints a REFUND slip counted as NR.
                var refund = front.Do("main pay 1 4 refund");
                Assert.Contains("main> | REFUND", refund);
                Assert.Contains("main> |Ticket counter 1/4 NR", refund);

                // A delivery order has no table to take a section from.
                Assert.Contains("main> | VAT RECEIPT", front.Do("main delivery", "main add 3 P2 Pasta 1 14 B", "main pay 3 1"));
            }
        }

        [Fact]
        public void Receipt_RetryReprintsTheClosingStateWithoutSigningAgain()
        {
            using (var front = new Front())
            {
                front.Do(Marc, "main order 3", "main add 1 S1 Soup 1 6.40 C");
                front.OnMain(() =>
                {
                    // Plants a closing state with an earlier signature before paying, as if a
                    // previous pay had signed but not finished.
                    Storage.UpdateClosingOrderState(Order(1).Id, new System.Collections.Generic.List<ExtendedPosEvent>
                    {
                        new ExtendedPosEvent
                        {
                            PosEvent = new PosEvent { TransactionNumber = 7, Products = { new ProductLine { ProductName = "Soup", Quantity = 1, SellingPrice = 6.40m, PrintVatRateId = "C" } } },
                            SignResult = new LocalSignResult { Signature = new SignatureData { Signature = "EARLIER-SIGNATURE", TicketNumber = 5, TicketCount = 9, PrintEventType = "NS" } }
                        }
                    });
                    return 0;
                });
                var receipt = front.Do("main pay 1 1");
                // The receipt reprints the planted signature and counter 5/9. The last received
                // event is still the pro forma from adding the soup, so no sale is signed again.
                Assert.Contains("main> | EARLIER-SIGNATURE", receipt);
                Assert.Contains("main> |Ticket counter 5/9 NS", receipt);
                Assert.StartsWith("pro forma", front.OnMain(() => Received(-1)));
                Assert.Equal("Finished: S1 1", front.OnMain(() => State(1)));
            }
        }

        [Fact]
        public void Prepayment_RegisteredThenVoidedOnTheFinalReceipt()
        {
            using (var front = new Front())
            {
                front.Do(Marc, "main order 3", "main add 1 P1 Pizza 2 12.50 B");
                // A prepayment of 10.00 prints as a line titled with the order number.
                var prepayment = front.Do("main pay 1 1:10.00 prepay");
                Assert.Contains("main> |1 x " + string.Format(Resource("PrepaymentForOrder_0"), 1), prepayment);
                // The prepayment is recorded against the order under register id "2".
                Assert.Equal("2", front.OnMain(() => Storage.GetPrepaymentRegisterId(Order(1).Id).Single().PrepaymentRegisterId));

                var final = front.Do("main pay 1 1");
                // The final receipt voids the prepayment as a -1 line. The cash due is 25.00 −
                // 10.00 = 15.00.
                Assert.Contains("main> |-1 x " + string.Format(Resource("VoidPrepaymentForOrder_0"), 1), final);
                Assert.Contains("main> |Cash 15.00", final);
                Assert.Contains("main> |Total 15.00", final);
                // The void goes to the device as product "2" (the register id) at -10.00 under
                // rate D.
                Assert.Equal("sale 85073003328 P1 2 25.00 B, 2 -1 -10.00 D", front.OnMain(() => Received(-1)));
            }
        }

        [Fact]
        public void PayInPayOut_SentToTheFdmAndSlipPrinted()
        {
            using (var front = new Front())
            {
                // Pay in and pay out each print a slip and send a drawer event, the pay out with a
                // negative amount.
                var output = front.Do(Marc, "main payin 50", "main payout 20");
                Assert.Contains("main> | PAY IN", output);
                Assert.Contains("main> |TOTAL 50.00", output);
                Assert.Contains("main> | PAY OUT", output);
                Assert.Contains("main> |TOTAL -20.00", output);
                Assert.Equal("drawer 85073003328 50.00", front.OnMain(() => Received(-2)));
                Assert.Equal("drawer 85073003328 -20.00", front.OnMain(() => Received(-1)));
            }
        }

        [Fact]
        public void Reports_CarryTheJournalTotals_ZClosesThePeriodAndRemovesFinishedOrders()
        {
            using (var front = new Front())
            {
                // Pizza 25.00 and wine 24.00 are paid by card: 49.00.
                front.Do(Marc, "main order 3", "main add 1 P1 Pizza 2 12.50 B", "main add 1 W1 Wine 1 24 A", "main pay 1 4");
                var x = front.Do("main x");
                Assert.Contains("main> |Sales receipts 1", x);
                Assert.Contains("main> |4 Card 49.00", x);
                // Wine's taxable amount is 24.00 / 1.21 ≈ 19.83. Adding pizza's 22.32 gives the
                // taxable total 42.15 checked below.
                Assert.Contains("main> |A 21% 19.83", x);
                Assert.Contains("main> |Total 42.15", x);
                Assert.DoesNotContain("Z report no.", x);

                // The Z report closes the period: order 1 has no stored state afterwards, and the
                // next X report counts no sales receipts.
                Assert.Contains("main> |Z report no. 1", front.Do("main z"));
                Assert.Equal("", front.OnMain(() => State(1)));
                Assert.Contains("main> |Sales receipts 0", front.Do("main x"));
            }
        }

        [Fact]
        public void ClockInOut_OfTheWaiterAndOfTheMainTerminalUser()
        {
            using (var front = new Front())
            {
                // Clock-on events come from opening sessions on each terminal; closing the waiter
                // session after another login sends a clock-off.
                front.Do(Marc, Anna, "waiter session open", "main session open", "waiter login 3 Kiosk 12345678901", "waiter session close");
                Assert.Equal("clock 90020212372 True", front.OnMain(() => Received(-3)));
                Assert.Equal("clock 85073003328 True", front.OnMain(() => Received(-2)));
                Assert.Equal("clock 97 False", front.OnMain(() => Received(-1)));
            }
        }

        [Fact]
        public void FdmUnreachable_OperationsQueuedTerminalsBlocked_SentAndUnblockedOnceBack()
        {
            using (var front = new Front())
            {
                front.Do(Marc, Anna, "main order 3", "main add 1 S1 Soup 1 6.40 C");
                // While the device is off, the receipt, the X report and the pay in are held back.
                // Both terminals are blocked, and the X report answers with the connection error.
                var offline = front.Do("fdm off", "main pay 1 1", "main x", "main payin 5");
                Assert.Contains("main> SCREEN BLOCKED: " + Resource("ErrorMessageNoConnectionWithFdm"), offline);
                Assert.Contains("waiter> SCREEN BLOCKED: ", offline);
                Assert.Contains("main> ERROR: " + Resource("ErrorMessageNoConnectionWithFdm"), offline);
                Assert.DoesNotContain("VAT RECEIPT", offline);
                // The blocked list holds only the waiter's terminal id.
                Assert.Equal(new[] { front.Restaurant.Group.Terminals[1].Id }, front.OnMain(() => Storage.GetBlockedTerminalsList()));

                // After the device is back and the clock advances, the queued receipt prints, both
                // screens unblock, and the queue and blocked list empty.
                var back = front.Do("fdm on", "wait 8");
                Assert.Contains("main> | VAT RECEIPT", back);
                Assert.Contains("main> SCREEN UNBLOCKED", back);
                Assert.Contains("waiter> SCREEN UNBLOCKED", back);
                Assert.Equal("drawer 85073003328 5.00", front.OnMain(() => Received(-1)));
                Assert.False(front.OnMain(() => Storage.ContainsCachedOperations()));
                Assert.Empty(front.OnMain(() => Storage.GetBlockedTerminalsList()));
            }
        }

        [Fact]
        public void FdmUnreachable_QueueReplayedInTheOrderItWasFilled()
        {
            using (var front = new Front())
            {
                // The offline operations are filled in this order: pay in, waiter clock-on, a new
                // line, then payment. The four asserts below read them back from oldest to newest.
                front.Do(Marc, Anna, "main order 3", "main add 1 S1 Soup 1 6.40 C", "fdm off", "main payin 5", "waiter session open",
                    "main add 1 B1 Beer 1 3.20 A", "main pay 1 1", "fdm on", "wait 5");
                Assert.Equal("drawer 85073003328 5.00", front.OnMain(() => Received(-4)));
                Assert.Equal("clock 90020212372 True", front.OnMain(() => Received(-3)));
                // Adding the beer offline is queued as a pro forma before the sale that holds both
                // lines.
                Assert.Equal("pro forma 85073003328 B1 1 3.20 A", front.OnMain(() => Received(-2)));
                Assert.Equal("sale 85073003328 S1 1 6.40 C, B1 1 3.20 A", front.OnMain(() => Received(-1)));
            }
        }

        [Fact]
        public void WaiterStart_BlockedAtOnceWhileTheMainTerminalIsInError_DocumentNumbersGoOn()
        {
            string runDirectory;
            using (var front = new Front())
            {
                runDirectory = front.RunDirectory;
                // The first run ends with a pay in queued while the device is off. The second
                // Front reuses the same directory, so the queue and storage survive.
                front.Do(Marc, "main order 3", "main add 1 S1 Soup 1 6.40 C", "main pay 1 1", "fdm off", "main payin 7");
            }
            using (var front = new Front(runDirectory: runDirectory))
            {
                var output = front.Do();
                // The waiter starts blocked because the main terminal still has queued operations,
                // and nothing unblocks before a login.
                Assert.Contains("waiter> SCREEN BLOCKED: ", output);
                Assert.DoesNotContain("SCREEN UNBLOCKED", output);
                Assert.True(front.OnMain(() => Storage.ContainsCachedOperations()));
                var sent = front.Do(Marc, "wait 5", "main order 3", "main add 1 S1 Soup 1 6.40 C", "main pay 1 1");
                Assert.Contains("main> SCREEN UNBLOCKED", sent);
                // The transaction number keeps counting from the earlier run instead of starting
                // over.
                Assert.Contains("main> |Transaction 4", sent);
                // The queued 7.00 pay in is sent before the new order's events.
                Assert.Equal("drawer 85073003328 7.00", front.OnMain(() => Received(-3)));
            }
        }

        [Fact]
        public void BelgianRounding_OfACashPaidOrder()
        {
            using (var front = new Front())
            {
                // A cash payment of 12.38 is rounded up to 12.40, while the card payment of the
                // same amount stays 12.38.
                Assert.Contains("main> |Cash 12.40", front.Do(Marc, "main order 3", "main add 1 S1 Soup 1 12.38 C", "main pay 1 1"));
                Assert.Contains("main> |Card 12.38", front.Do("main order 4", "main add 2 S1 Soup 1 12.38 C", "main pay 2 4"));
            }
        }

        /// <summary>The order's stored state and lines, with "+closing" while a closing state is kept.</summary>
        internal static string State(int number)
        {
            // Empty when the order has no stored state, for instance once a Z report has removed
            // finished orders.
            var id = Order(number).Id;
            var state = Storage.GetOrderState(id);
            return (state == null ? string.Empty : $"{state.State}: " + string.Join(", ", state.Order.Sales.Select(line => $"{line.ProductCode} {line.Quantity:0.##}")))
                + (Storage.GetClosingOrderState(id) == null ? string.Empty : "+closing");
        }

        /// <summary>
        /// Reads through the current UI culture from the plugin assembly's resources, so the
        /// expected messages match what the plugin prints.
        /// </summary>
        private static string Resource(string name) =>
            new System.Resources.ResourceManager("Brarovo.Front.Api.BoiteNoire.Resources.LocalResources", typeof(BoiteNoirePlugin).Assembly).GetString(name);
    }
}
