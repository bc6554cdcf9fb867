/*
 * Plugin entry point. The constructor registers the cash register factory on the main terminal or
 * on terminals with host points of sale; otherwise it pushes WaiterOperations instead. It then
 * adds a custom rounding handler. Every registration goes onto a stack so Dispose can undo them in
 * reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.BoiteNoire.Helpers;

namespace Brarovo.Front.Api.BoiteNoire
{
	[PluginLicenseModuleId(ModuleId)]
	public class BoiteNoirePlugin : IFrontPlugin, IDisposable
	{
		private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
		public const int ModuleId = 21039918;

		public BoiteNoirePlugin()
		{
			BoiteNoireFactory factory = new BoiteNoireFactory();

			try
			{
				// Checks if main terminal or terminal with internal POSs (warehouse)
				if (Equals(RestaurantHelpers.Terminal, RestaurantHelpers.MainTerminal) ||
						PluginContext.Operations.GetHostTerminalPointsOfSale().Any())
				{
					subscriptions.Push(PluginContext.Operations.RegisterCashRegisterFactory(factory));
				}
				else
				{
					subscriptions.Push(new WaiterOperations());
				}
				
				subscriptions.Push(PluginContext.Operations.RegisterCustomRoundingHandler(order => RoundingHelpers.CalculateBelgianRounding(order)));
			}
			catch (LicenseRestrictionException ex)
			{
				PluginContext.Log.Warn(ex.Message);
				return;
			}
			catch (PaymentSystemRegistrationException exception)
			{
				PluginContext.Log.WarnFormat("BoiteNoire factory: '{0}' wasn't registered. Reason: {1}", factory.CodeName, exception.Message);
				return;
			}
			PluginContext.Log.InfoFormat("BoiteNoire factory: '{0}' was successfully registered on server.", factory.CodeName);
		}
		public void Dispose()
		{
			while (subscriptions.Any())
			{
				IDisposable subscription = this.subscriptions.Pop();
				try
				{
					// A RemotingException is swallowed so the remaining subscriptions are still
					// disposed.
					subscription.Dispose();
				}
				catch (System.Runtime.Remoting.RemotingException)
				{
					// copes with badly implemented sponsors
				}
			}
		}
	}
}
