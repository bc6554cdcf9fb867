/*
 * Serializable record that links a prepayment id to a product name and a register id. The public
 * fields and the parameterless constructor let XmlSerializer round-trip it.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.BoiteNoire
{
	[Serializable]
	public class PrepaymentInfo
	{
		public Guid PrepaymentId;
		public string ProductName;
		public string PrepaymentRegisterId;

		public PrepaymentInfo() { }

		public PrepaymentInfo(Guid prepaymentId, string productName, string prepaymentRegisterId) 
		{
			PrepaymentId = prepaymentId;
			ProductName = productName;
			PrepaymentRegisterId = prepaymentRegisterId;
		}
	}
}
