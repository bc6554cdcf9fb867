/*
 * Builds printer markup for sales and refund receipts, X/Z reports and cash pay-in/pay-out slips
 * as sequences of XElement tags such as center, left, pair, line, np and table. CreateChequeData
 * flattens a PosEvent into a DoChequeData, and GenerateReceiptDocElements renders that together
 * with the signing result and the terminal's PosInfo. The three generators are iterator methods,
 * so nothing is built until the caller enumerates the result. Each new enumeration rebuilds every
 * element and reads DateTime.Now again. The class is static and keeps no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FDM.Client;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.BoiteNoire.Resources;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.BoiteNoire
{
	/// <summary>
	/// Генератор чеков и отчётов
	/// </summary>
	public static class PrintDocumentGenerator
	{
		/// <summary>
		/// Создаёт доп. данные для генерации чека
		/// </summary>
		/// <param name="extendedPosEvent">Доп. данные, сохранённые из api колбэка</param>
		/// <param name="cashierName">Имя кассира</param>
		/// <param name="sectionId">Id секции</param>
		/// <returns></returns>
		public static DoChequeData CreateChequeData(ExtendedPosEvent extendedPosEvent, string cashierName, System.Guid? sectionId)
		{
			// Unwraps the stored event and delegates to the PosEvent overload, so extendedPosEvent
			// itself must not be null.
			return CreateChequeData(extendedPosEvent.PosEvent, cashierName, sectionId);
		}

		/// <summary>
		/// Создаёт доп. данные для генерации чека
		/// </summary>
		/// <param name="posEvent">Данные о платеже, сохраненные из api колбэка</param>
		/// <param name="cashierName">Имя кассира</param>
		/// <param name="sectionId">Id секции</param>
		/// <returns></returns>
		public static DoChequeData CreateChequeData(PosEvent posEvent, string cashierName, System.Guid? sectionId)
		{
			// Each product becomes one SaleLineData with its discounts split by type: LINE amounts
			// are summed into one value and RECEIPT amounts into another, and discounts of any
			// other type are dropped. An empty discount list sums to 0. For example, LINE
			// discounts 1.50 and 0.50 with one RECEIPT discount of 2.00 give 2.00 and 2.00.
			// IsRefund is copied onto every line. ToList fixes the lines and payments at this
			// moment, so later enumerations do not query posEvent again.
			return new DoChequeData
			{
				PosEvent = posEvent,
				/* 
				 Записываем в чек следующие данные о продуктах
				 */
				SaleData = posEvent.Products.Select(line => new SaleLineData(
					line.Quantity, line.Discounts.Where(discountLine => discountLine.DiscountType == DiscountTypes.LINE)
						.Sum(discountLine => discountLine.DiscountAmount),
					line.ProductGroupId, line.ProductGroupName, line.ProductId, line.ProductName,
					line.Discounts.Where(discountLine => discountLine.DiscountType == DiscountTypes.RECEIPT)
						.Sum(discountLine => discountLine.DiscountAmount), line.PrintVatRateId,
					line.SellingPrice, line.VatRateId, posEvent.IsRefund)).ToList(),
				Payments = posEvent.Payments.Select(payment => new PaymentData(payment.PaymentName, payment.PayAmount)).ToList(),
				DocumentNumber = posEvent.TransactionNumber,
				CashierName = cashierName,
				RestaurantSectionId = sectionId
			};
		}

		/// <summary>
		/// Генерирует документ чека для доп. устройства "ФРМ Чековый принтер"
		/// </summary>
		/// <param name="chequeData">Доп. данные чека</param>
		/// <param name="signResult">Результат подписи чека</param>
		/// <param name="posInfo">Информация о терминале</param>
		/// <param name="isFiscal">Флаг: является ли подписанным документом</param>
		/// <returns></returns>
		public static IEnumerable<XElement> GenerateReceiptDocElements(DoChequeData chequeData, LocalSignResult signResult, PosInfo posInfo, bool isFiscal)
		{
			// Only a fiscal document looks at IsRefund; a non-fiscal document always gets the bill
			// title, even for a refund.
			var chequeTitle = isFiscal
				? chequeData.PosEvent.IsRefund
					?ChequeTemplate.RefundVatReceipt
					:ChequeTemplate.VatReceipt
				: ChequeTemplate.BillChequeTitle;
			yield return new XElement("center", new XElement("f1", chequeTitle));
			yield return new XElement("np");
			yield return new XElement("center", posInfo.CompanyName);
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.CompanyTaxId), new XAttribute("right", posInfo.CompanyTaxId));
			yield return new XElement("left", ChequeTemplate.CompanyAddress + " " + posInfo.CompanyAddress);
			yield return new XElement("np");
			yield return new XElement("line");
			yield return new XElement("pair",  new XAttribute("left", ChequeTemplate.Transaction), new XAttribute("right", chequeData.DocumentNumber));
			// This is the local time at which the sequence is enumerated, formatted with the
			// current culture. It is not the signing time, which is printed further down.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.DateTime), new XAttribute("right", System.DateTime.Now.ToString("G")));
			yield return new XElement("np");
			yield return new XElement("left", ChequeTemplate.Operator);
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Name), new XAttribute("right", chequeData.CashierName));
			yield return new XElement("np");
			yield return new XElement("left", ChequeTemplate.Articles);
			foreach (var saleData in chequeData.SaleData)
			{
				// The left side shows quantity and product name, and the right side shows FullSum
				// with two decimals plus the line's TaxId.
				yield return new XElement("pair", new XAttribute("left", string.Format(ChequeTemplate.Amount_x_Name, saleData.Amount, saleData.ProductName)), 
					new XAttribute("right", string.Format(ChequeTemplate.Price_Vat, saleData.FullSum.ToString("F2"), saleData.TaxId)));
				// Discount rows appear only for non-zero amounts and are printed negated, so a
				// discount of 2.00 shows as -2.00.
				if (saleData.LineDiscount != decimal.Zero)
				{
					yield return new XElement("pair", new XAttribute("left", ChequeTemplate.LineDiscount),
						new XAttribute("right",string.Format(ChequeTemplate.Price_Vat, (-saleData.LineDiscount).ToString("F2"), saleData.TaxId)));
				}
				if (saleData.ReceiptDiscount != decimal.Zero)
				{
					yield return new XElement("pair", new XAttribute("left", ChequeTemplate.ReceiptDiscount),
						new XAttribute("right",string.Format(ChequeTemplate.Price_Vat, (-saleData.ReceiptDiscount).ToString("F2"), saleData.TaxId)));
				}
			}

			yield return new XElement("line");
			// The total is recomputed from the sale lines rather than taken from the payments.
			// FullSum 10.00 with a line discount of 1.00 and a receipt discount of 0.50 gives
			// 8.50. Payments are listed below and are not compared with this figure.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.TotalAmount),
				new XAttribute("right", chequeData.SaleData.Sum(i => i.FullSum - i.LineDiscount - i.ReceiptDiscount).ToString("F2")));
			yield return new XElement("np");
			yield return new XElement("left", ChequeTemplate.Payments);
			yield return new XElement("line");
			foreach (var payment in chequeData.Payments)
			{
				yield return new XElement("pair", new XAttribute("left", payment.Name), new XAttribute("right", payment.Sum.ToString("F2")));
			}
			yield return new XElement("line");
			yield return new XElement("np");
			yield return new XElement("left", ChequeTemplate.VAT);
			yield return new XElement("line");
			// One column layout is shared by the header row and every VAT row. When an XElement
			// that already has a parent is added to another parent, LINQ to XML adds a copy, so
			// every table gets its own columns element.
			var tableElement = new XElement("columns",
				new XElement("column", new XAttribute("width", 8), new XAttribute("align", "left")),
				new XElement("column", new XAttribute("autowidth", "right"), new XAttribute("maxwidth", 10), new XAttribute("align", "right")),
				new XElement("column", new XAttribute("autowidth", "right"), new XAttribute("maxwidth", 9), new XAttribute("align", "right")),
				new XElement("column", new XAttribute("autowidth", "right"), new XAttribute("maxwidth", 10), new XAttribute("align", "right")));
			// This header row has an empty first cell so the three amount captions line up over
			// the amount columns of the rows below.
			yield return new XElement("table",
				tableElement,
				new XElement("cells",
					new XElement("ct", string.Empty),
					new XElement("ct", ChequeTemplate.TaxableAmount),
					new XElement("ct", ChequeTemplate.VatAmount),
					new XElement("ct", ChequeTemplate.TotalAmount)));

			// These totals are accumulated only from the signing result's VAT splits. When
			// signResult or VatSplits is null, only the header row is printed.
			var totalTaxable = default(decimal);
			var totalVat = default(decimal);
			if (signResult?.VatSplits != null)
			{
				foreach (var vatSplit in signResult.VatSplits)
				{
					// Each split prints its rate label, taxable amount, VAT amount and their sum.
					// Taxable 100.00 with VAT 21.00 prints a gross of 121.00.
					yield return new XElement("table",
						tableElement,
						new XElement("cells",
							new XElement("ct", string.Format(ChequeTemplate.TaxIdFormat, vatSplit.PrintVatRateId, vatSplit.VATRate)),
							new XElement("ct", vatSplit.TaxableAmount.ToString("F2")),
							new XElement("ct", vatSplit.VATAmount.ToString("F2")),
							new XElement("ct", (vatSplit.TaxableAmount + vatSplit.VATAmount).ToString("F2"))));
					totalTaxable += vatSplit.TaxableAmount;
					totalVat += vatSplit.VATAmount;
				}
				// The summary row appears only for two or more splits, because with a single split
				// it would repeat that split's row.
				if (signResult.VatSplits.Count > 1)
				{
					yield return new XElement("table",
						tableElement,
						new XElement("cells",
							new XElement("ct", ChequeTemplate.VatTotalName),
							new XElement("ct", totalTaxable.ToString("F2")),
							new XElement("ct", totalVat.ToString("F2")),
							new XElement("ct", (totalTaxable + totalVat).ToString("F2"))));
				}
			}
			yield return new XElement("line");
			yield return new XElement("np");
			yield return new XElement("center", ChequeTemplate.ControlData);
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Terminal), new XAttribute("right", posInfo.TerminalName));
			// The control fields use null-conditional access, so a missing signResult or Signature
			// prints empty values instead of throwing.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PluHash), new XAttribute("right", signResult?.Signature?.PrintPluHash ?? string.Empty));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosSerialNumber), new XAttribute("right", posInfo.PosSerialNumber));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosVersion), new XAttribute("right", posInfo.PosVersion));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Transaction), new XAttribute("right", chequeData.DocumentNumber));
			// Null propagation short-circuits the whole chain, including ToString, so the fallback
			// is an empty string when there is no signature.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.SignDateTime), new XAttribute("right", signResult?.Signature?.SignDateTime.ToString("G") ?? string.Empty));
			// This is printed as "TicketNumber/TicketCount PrintEventType". With no signature the
			// null parts interpolate as empty, leaving only "/ ".
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.ReceiptCounter), new XAttribute("right",
				$"{signResult?.Signature?.TicketNumber}/{signResult?.Signature?.TicketCount} {signResult?.Signature?.PrintEventType}"));
			var signature = signResult?.Signature?.Signature;
			// The signature caption and value are printed only when a signature string is present.
			if (!string.IsNullOrEmpty(signature))
			{
				yield return new XElement("left", ChequeTemplate.ReceiptSignature);
				yield return new XElement("right", signature);
			}

			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.FDMSerialNumber), new XAttribute("right", signResult?.Signature?.FDMSerialNumber ?? string.Empty));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.VSCIdentificationNumber), new XAttribute("right", signResult?.Signature?.VSCIdentificationNumber ?? string.Empty));
			yield return new XElement("np");
		}

		/// <summary>
		/// Генерирует документ отчета для доп. устройства "ФРМ Чековый принтер"
		/// </summary>
		/// <param name="report">Отчет</param>
		/// <param name="posInfo">Информация о терминале</param>
		/// <returns></returns>
		public static IEnumerable<XElement> GenerateReportDocElements(DataRecord report, PosInfo posInfo)
		{
			// Report output has no fiscal or refund title switch and always ends with the
			// not-fiscal notice.
			yield return new XElement("center", ChequeTemplate.XZReportTitle);
			yield return new XElement("np");
			yield return new XElement("center", posInfo.CompanyName);
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.CompanyTaxId), new XAttribute("right", posInfo.CompanyTaxId));
			yield return new XElement("center", ChequeTemplate.CompanyAddress + " " + posInfo.CompanyAddress);
			yield return new XElement("np");
			yield return new XElement("line");
			yield return new XElement("pair", 
				new XAttribute("left", report.CompanyName),
				new XAttribute("right", report.ReportDate.ToString("d")));
			yield return new XElement("pair", 
				new XAttribute("left", report.VatRegistrationNumber),
				new XAttribute("right", report.ReportTime.ToString("t")));
			// The Z report number is printed only for Z reports, so X reports go straight on to
			// the receipt counts.
			if (report.ReportType == ReportTypes.Z)
			{
				yield return new XElement("pair", 
					new XAttribute("left", ChequeTemplate.ZReportNumber),
					new XAttribute("right", report.ZReportNumber));
			}
			yield return new XElement("np");
			yield return new XElement("line");
			// The captions for the receipt counts come from the report record itself rather than
			// from ChequeTemplate.
			yield return new XElement("pair",
				new XAttribute("left", report.SalesReceiptCountTitle),
				new XAttribute("right", report.SalesReceiptCount));
			yield return new XElement("pair",
				new XAttribute("left", report.RefundReceiptCountTitle),
				new XAttribute("right", report.RefundReceiptCount));

			// The payment section is skipped entirely when there are no payment lines. Payments
			// and PaymentLines must not be null.
			if (report.Payments.PaymentLines.Any())
			{
				yield return new XElement("np");
				yield return new XElement("center", report.Payments.PaymentTypeColumnTitle);
				yield return new XElement("line");
				foreach (var payment in report.Payments.PaymentLines)
				{
					// Each payment row joins the payment Id and Name with a space on the left.
					yield return new XElement("pair",
						new XAttribute("left", payment.Id + " " + payment.Name),
						new XAttribute("right", payment.Amount.ToString("F2")));
				}

				// The printed total is the report's own Total and is not summed from the lines
				// above.
				yield return new XElement("pair",
					new XAttribute("left", report.Payments.TotalsTitle),
					new XAttribute("right", report.Payments.Total.ToString("F2")));
				yield return new XElement("line");
			}

			// The VAT section follows the same pattern: it is omitted when there are no VAT lines,
			// and VatRecords must not be null.
			if (report.VatRecords.VatLines.Any())
			{
				yield return new XElement("np");
				yield return new XElement("center", report.VatRecords.VatColumnTitle);
				yield return new XElement("line");
				foreach (var vat in report.VatRecords.VatLines)
				{
					// Only the taxable amount per rate is printed here; no VAT amount column
					// exists in the report.
					yield return new XElement("pair",
						new XAttribute("left", vat.VatRate),
						new XAttribute("right", vat.TotalTaxableAmount.ToString("F2")));
				}

				// As with payments, the total comes from the record's own TotalTaxableAmount
				// rather than from the lines above.
				yield return new XElement("pair",
					new XAttribute("left", report.VatRecords.TotalTitle),
					new XAttribute("right", report.VatRecords.TotalTaxableAmount.ToString("F2")));
				yield return new XElement("line");
			}

			// This line is always emitted, so when a section above was printed, two line tags
			// follow each other.
			yield return new XElement("line");
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Terminal), new XAttribute("right", posInfo.TerminalName));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosSerialNumber), new XAttribute("right", posInfo.PosSerialNumber));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosVersion), new XAttribute("right", posInfo.PosVersion));
			yield return new XElement("np");
			yield return new XElement("center", ChequeTemplate.IsNotFiscalDocument);
		}

		/// <summary>
		/// Генерирует документ подтверждения действия пополнения/изъятия средств
		/// </summary>
		/// <param name="sum">Сумма действия</param>
		/// <param name="cashier">Кассир, выполняющий действие</param>
		/// <param name="posInfo">Информация о терминале</param>
		/// <returns></returns>
		public static IEnumerable<XElement> GeneratePayInOutDocElements(decimal sum, IUser cashier, PosInfo posInfo)
		{
			// The sign of sum chooses the title: a positive sum means pay-in, and zero or negative
			// means pay-out.
			yield return new XElement("center", sum > decimal.Zero ? ChequeTemplate.PayIn : ChequeTemplate.PayOut);
			yield return new XElement("np");
			yield return new XElement("center", posInfo.CompanyName);
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.CompanyTaxId), new XAttribute("right", posInfo.CompanyTaxId));
			yield return new XElement("center", ChequeTemplate.CompanyAddress + " " + posInfo.CompanyAddress);
			yield return new XElement("np");
			yield return new XElement("line");
			// The sum is printed as given, so a pay-out of -50 shows as -50.00.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Total), new XAttribute("right", sum.ToString("F2")));
			yield return new XElement("line");
			// The cashier must not be null, since its Name is read directly.
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Name), new XAttribute("right", cashier.Name));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.Terminal), new XAttribute("right", posInfo.TerminalName));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosSerialNumber), new XAttribute("right", posInfo.PosSerialNumber));
			yield return new XElement("pair", new XAttribute("left", ChequeTemplate.PosVersion), new XAttribute("right", posInfo.PosVersion));
			yield return new XElement("np");
			// The slip ends with the same not-fiscal notice as the reports.
			yield return new XElement("center", ChequeTemplate.IsNotFiscalDocument);
		}
	}
}
