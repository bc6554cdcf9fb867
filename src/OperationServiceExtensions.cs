/*
 * Adds a GetCredentials extension that authenticates with a fixed plugin-user pin. An
 * authentication failure is logged as a warning and then rethrown to the caller.
 */
using System;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.BoiteNoire
{
	static class OperationServiceExtensions
	{
		private const string Pin = "<plugin-user-pin>";

		public static ICredentials GetCredentials(this IOperationService operationService)
		{
			if (operationService == null)
			{
				throw new ArgumentNullException("operationService");
			}

			try
			{
				return operationService.AuthenticateByPin(Pin);
			}
			catch (AuthenticationException)
			{
				PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
				throw;
			}
		}
	}
}
