using FDM.Client;

namespace Brarovo.Front.Api.BoiteNoire
{
	/// <summary>
	/// A POS event together with what the FDM answered when it signed it.
	/// </summary>
	public sealed class ExtendedPosEvent
	{
		public PosEvent PosEvent;
		public LocalSignResult SignResult;
	}

	/// <summary>
	/// One printed receipt line.
	/// </summary>
	public sealed class SaleLineData
	{
		public SaleLineData(decimal amount, decimal lineDiscount, string productGroupId, string productGroupName, string productId,
			string productName, decimal receiptDiscount, string taxId, decimal fullSum, string vatRateId, bool isRefund)
		{
			Amount = amount;
			LineDiscount = lineDiscount;
			ProductName = productName;
			ReceiptDiscount = receiptDiscount;
			TaxId = taxId;
			FullSum = fullSum;
		}

		public decimal Amount { get; }
		public decimal LineDiscount { get; }
		public string ProductName { get; }
		public decimal ReceiptDiscount { get; }
		public string TaxId { get; }
		public decimal FullSum { get; }
	}

	public enum Languages
	{
		en,
		de,
		fr,
		nl
	}
}
