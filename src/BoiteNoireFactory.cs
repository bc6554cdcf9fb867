/*
 * Builds the device factory that the plugin registers. At construction it assembles default cash
 * register settings from the static setting definitions, the default payment types and the default
 * tax items. Create rejects null settings and otherwise returns a new BoiteNoire for the given
 * device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.BoiteNoire
{
	sealed class BoiteNoireFactory : MarshalByRefObject, ICashRegisterFactory
	{
		public BoiteNoireFactory()
		{
			this.DefaultDeviceSettings = InitDefaultDeviceSettings();
		}

		#region IDeviceFactory Members
		public string CodeName { get { return "BoîteNoire/ZwarteDoos"; } }

		public DeviceSettings DefaultDeviceSettings { get; private set; }

		public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			return new BoiteNoire(deviceId, settings);
		}
		#endregion

		private DeviceSettings InitDefaultDeviceSettings()
		{
			// Reflection collects every non-public static field of BoiteNoireSettings and casts it
			// to DeviceSetting. All such fields there are the Default* settings, but a static
			// field of another type would throw InvalidCastException.
			var cashRegisterSettings = new CashRegisterSettings
			{
				Code = CodeName,

				Settings = new List<DeviceSetting>(typeof(BoiteNoireSettings)
					.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
					.Select(info => (DeviceSetting)info.GetValue(null))),

				FiscalRegisterPaymentTypes = BoiteNoire.DefaultPayments
					.Select(type => type.ToPaymentItem())
					.ToList(),

				FiscalRegisterTaxItems = BoiteNoire.DefaultTaxItems.Values.ToList()
			};

			return cashRegisterSettings;
		}
	}
}
