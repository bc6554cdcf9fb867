/*
 * Wraps a CashRegisterSettings object and gives typed, name-based access to its device settings
 * and its tax and payment lists. The constructor pushes the configured VAT percentages into the
 * four tax items A to D. The static Default* definitions are never read here by name; the factory
 * picks them up by reflection to form the admin defaults. Because of that, each default's Name
 * must match the string used by its getter.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarovo.Front.Api.BoiteNoire.Resources;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.UI;
using FDM.Client;
using System;

namespace Brarovo.Front.Api.BoiteNoire
{
	/// <summary>
	/// Permits easy access to cash register configuration.
	/// </summary>
	public class BoiteNoireSettings
	{
		readonly CashRegisterSettings cashRegisterSettings;

		public BoiteNoireSettings(CashRegisterSettings newSettings)
		{
			this.cashRegisterSettings = newSettings;
			
			// This is a precondition: the settings must hold exactly one tax item for each id A,
			// B, C and D, because Single throws on none or on duplicates. They must also contain
			// the VatA to VatD settings, because a missing one gives null here.
			var vatA = this.CashRegisterSettings.FiscalRegisterTaxItems.Single(item => item.TaxId.Equals("A", StringComparison.InvariantCultureIgnoreCase));
			// An empty VAT value becomes 0%, so a cleared VatA produces a tax item of 0.
			vatA.TaxPercent = this.VatA.Value.HasValue ? this.VatA.Value.Value : 0;
			var vatB = this.CashRegisterSettings.FiscalRegisterTaxItems.Single(item => item.TaxId.Equals("B", StringComparison.InvariantCultureIgnoreCase));
			vatB.TaxPercent = this.VatB.Value.HasValue ? this.VatB.Value.Value : 0;
			var vatC = this.CashRegisterSettings.FiscalRegisterTaxItems.Single(item => item.TaxId.Equals("C", StringComparison.InvariantCultureIgnoreCase));
			vatC.TaxPercent = this.VatC.Value.HasValue ? this.VatC.Value.Value : 0;
			var vatD = this.CashRegisterSettings.FiscalRegisterTaxItems.Single(item => item.TaxId.Equals("D", StringComparison.InvariantCultureIgnoreCase));
			vatD.TaxPercent = this.VatD.Value.HasValue ? this.VatD.Value.Value : 0;
		}

		public CashRegisterSettings CashRegisterSettings
		{
			get { return this.cashRegisterSettings; }
		}

		/// <summary>
		/// Gets device setting value by its name
		/// </summary>
		/// <typeparam name="T">A type of requested setting derived from base TSDK type</typeparam>
		/// <param name="name">Name of the device setting</param>
		private T GetSetting<T>(string name) where T : DeviceSetting
		{
			// Matching is case-sensitive and returns the first hit. An unknown name gives null,
			// and a setting whose name matches but whose type is different throws
			// InvalidCastException.
			return (T)this.CashRegisterSettings.Settings.FirstOrDefault(
				setting => { return setting.Name == name; }
			);
		}

		// Properties below available only in admin UI and allow only some available values
		#region Admin settings

		public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems
		{
			get { return this.cashRegisterSettings.FiscalRegisterTaxItems; }
		}

		public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes
		{
			get { return this.cashRegisterSettings.FiscalRegisterPaymentTypes; }
		}

		public DeviceStringSetting PosSerial
		{
			get { return GetSetting<DeviceStringSetting>("PosSerial"); }
		}

		public DeviceStringSetting FdmKey
		{
			get { return GetSetting<DeviceStringSetting>("FdmKey"); }
		}

		public DeviceStringSetting PassPhrase
		{
			get { return GetSetting<DeviceStringSetting>("PassPhrase"); }
		}

		public DeviceNumberSetting VatA
		{
			get { return GetSetting<DeviceNumberSetting>("VatA"); }
		}

		public DeviceNumberSetting VatB
		{
			get { return GetSetting<DeviceNumberSetting>("VatB"); }
		}

		public DeviceNumberSetting VatC
		{
			get { return GetSetting<DeviceNumberSetting>("VatC"); }
		}

		public DeviceNumberSetting VatD
		{
			get { return GetSetting<DeviceNumberSetting>("VatD"); }
		}

		public DeviceCustomEnumSetting Language
		{
			get { return GetSetting<DeviceCustomEnumSetting>("Language"); }
		}

		public DeviceCustomEnumSetting Culture
		{
			get { return GetSetting<DeviceCustomEnumSetting>("Culture"); }
		}
		#endregion

		#region Access Admin values for FDM connection
		// Contains default values for corresponding parameters
		// Appear in admin UI
		static readonly DeviceStringSetting DefaultPosSerial = new DeviceStringSetting
		{
			Name = "PosSerial",
			Value = "",
			Label = LocalResources.PosSerialSetting
		};

		static readonly DeviceStringSetting DefaultFdmKey = new DeviceStringSetting
		{
			Name = "FdmKey",
			Value = "",
			Label = LocalResources.FDMKeySetting
		};

		static readonly DeviceStringSetting DefaultPassPhrase = new DeviceStringSetting
		{
			Name = "PassPhrase",
			Value = "",
			Label = LocalResources.PassPhraseSetting
		};

		/// <summary>
		/// The VAT defaults are 21, 12, 6 and 0 percent, each constrained to the range 0 to 100.
		/// </summary>
		static readonly DeviceNumberSetting DefaultVatA = new DeviceNumberSetting
		{
			Name = "VatA",
			Value = 21,
			Label = LocalResources.VatASetting,
			SettingKind = DeviceNumberSettingKind.PositiveOrZero,
			MinValue = 0,
			MaxValue = 100
		};

		static readonly DeviceNumberSetting DefaultVatB = new DeviceNumberSetting
		{
			Name = "VatB",
			Value = 12,
			Label = LocalResources.VatBSetting,
			SettingKind = DeviceNumberSettingKind.PositiveOrZero,
			MinValue = 0,
			MaxValue = 100
		};

		static readonly DeviceNumberSetting DefaultVatC = new DeviceNumberSetting
		{
			Name = "VatC",
			Value = 6,
			Label = LocalResources.VatCSetting,
			SettingKind = DeviceNumberSettingKind.PositiveOrZero,
			MinValue = 0,
			MaxValue = 100
		};

		static readonly DeviceNumberSetting DefaultVatD = new DeviceNumberSetting
		{
			Name = "VatD",
			Value = 0,
			Label = LocalResources.VatDSetting,
			SettingKind = DeviceNumberSettingKind.PositiveOrZero,
			MinValue = 0,
			MaxValue = 100
		};

		/// <summary>
		/// English is the preselected language; the stored values are the Languages enum names.
		/// </summary>
		static readonly DeviceCustomEnumSetting DefaultLanguage = new DeviceCustomEnumSetting
		{
			Name = "Language",
			IsList = true,
			Label = LocalResources.LanguageSetting,
			Values = new List<DeviceCustomEnumSettingValue>
			{
				new DeviceCustomEnumSettingValue(Languages.en.ToString(), LocalResources.EnglishLanguageSetting) { IsDefault = true },
				new DeviceCustomEnumSettingValue(Languages.de.ToString(), LocalResources.GermanLanguageSetting) { IsDefault = false },
				new DeviceCustomEnumSettingValue(Languages.fr.ToString(), LocalResources.FrenchLanguageSetting) { IsDefault = false },
				new DeviceCustomEnumSettingValue(Languages.nl.ToString(), LocalResources.DutchLanguageSetting) { IsDefault = false }
			}
		};

		/// <summary>
		/// Lists every specific culture sorted by display name. The entry matching the current
		/// culture at type initialization is marked as the default.
		/// </summary>
		static readonly DeviceCustomEnumSetting DefaultCulture = new DeviceCustomEnumSetting
		{
			Name = "Culture",
			IsList = true,
			Label = LocalResources.CultureSetting,
			Values = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
				.OrderBy(info => info.DisplayName)
				.Select(
				info => new DeviceCustomEnumSettingValue(info.Name, info.DisplayName) { IsDefault = info.Name == CultureInfo.CurrentCulture.Name })
				.ToList(),
		};
		#endregion
	}
}
