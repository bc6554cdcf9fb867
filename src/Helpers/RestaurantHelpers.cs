/*
 * Caches the host terminal, its group and the group's main terminal on first use; Group must stay
 * declared before MainTerminal, which reads it.
 */
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  internal static class RestaurantHelpers
  {
    public static ITerminal Terminal { get; } = PluginContext.Operations.GetHostTerminal();
    public static ITerminalsGroup Group { get; } = PluginContext.Operations.GetHostTerminalsGroup();
    public static ITerminal MainTerminal { get; } = Group.MainTerminal;
  }
}
