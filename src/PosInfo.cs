/*
 * An immutable snapshot of the point-of-sale identity and company details, read from the plugin
 * context when the object is constructed.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.BoiteNoire.Helpers;

namespace Brarovo.Front.Api.BoiteNoire
{
	#pragma warning disable 1591
	/// <summary>
	/// Permits easy access to PosInfo
	/// </summary>
	public sealed class PosInfo
	{
		public PosInfo(string posSerialNumber)
		{
			PosSerialNumber = posSerialNumber;
			PosVersion = PluginContext.Integration.GetApplicationVersion();
			var cashRegisterInfo = PluginContext.Operations.GetHostTerminalPointsOfSale().FirstOrDefault()?.CashRegister;
			var restaurant = PluginContext.Operations.GetHostRestaurant();
			TerminalGuid = RestaurantHelpers.Terminal.Id;
			// If a host point of sale with a cash register exists, the register number of the
			// first one is appended. For example, terminal "Bar" with register 2 gives "Bar (2)".
			TerminalName = RestaurantHelpers.Terminal.Name + (cashRegisterInfo != null ? string.Format(" ({0})", cashRegisterInfo.Number) : string.Empty);
			CompanyName = restaurant.Name;
			CompanyTaxId = restaurant.TaxId;
			CompanyAddress = restaurant.Address;
		}

		public string PosSerialNumber { get; }
		public string PosVersion { get; }
		public string TerminalId
		{
			get
			{
				// The string form of TerminalGuid, recomputed on every read.
				return TerminalGuid.ToString();
			}
		}
		public Guid TerminalGuid { get; }
		public string TerminalName { get; }
		public string CompanyName { get; }
		public string CompanyTaxId { get; }
		public string CompanyAddress { get; }
	}
	#pragma warning restore 1591
}
