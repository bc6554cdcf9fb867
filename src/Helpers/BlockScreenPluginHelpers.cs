/*
 * Forwards block and unblock requests as external operations to the module, service and operation
 * names held in the constants below, and logs each request before sending it.
 */
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  internal static class BlockScreenPluginHelpers
  {
    private const int BlockScreenPluginModuleId = 21041518;
    private const string ServiceName = "BlockScreenPlugin";
    private const string BlockOperationName = "BlockTerminal";
    private const string UnblockOperationName = "UnblockTerminal";

    public static void Block(string reason)
    {
      PluginContext.Log.Info("Blocking screen: " + reason);

      // The reason string is the operation argument and the terminal argument is null; the bool
      // result is discarded.
      PluginContext.Operations.CallExternalOperation<string, bool>(BlockScreenPluginModuleId, ServiceName, BlockOperationName, reason, default(ITerminal));
    }

    public static void Unblock()
    {
      PluginContext.Log.Info("Unblocking screen");

      PluginContext.Operations.CallExternalOperation<byte[], bool>(BlockScreenPluginModuleId, ServiceName, UnblockOperationName, null, default(ITerminal));
    }
  }
}
