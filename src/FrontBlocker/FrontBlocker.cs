/*
 * Shows a block screen with the no-connection message, then polls shouldBlock every three seconds
 * on a timer thread until it returns false. At that point it clears the error flag, removes the
 * screen and disposes the timer. The flag is shared between callers and that timer callback.
 */
using System;
using System.Threading;
using System.Timers;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.BoiteNoire.Resources;

namespace Brarovo.Front.Api.BoiteNoire.FrontBlocker
{
  public sealed class FrontBlocker
  {
    private readonly TimeSpan retryInterval = TimeSpan.FromSeconds(3);
    private readonly Func<bool> shouldBlock;
    private volatile int errorState;
    public bool ErrorState { get { return errorState == 1; } }

    public FrontBlocker(Func<bool> shouldBlock)
    {
      this.shouldBlock = shouldBlock;
    }

    public void OpenBlockScreen()
    {
      // The atomic swap lets only the first caller through; while the flag is 1, later calls
      // return without opening a second screen or starting a second timer.
      if (Interlocked.Exchange(ref errorState, 1) != 0)
      {
        return;
      }

      PluginContext.Log.Info("[FrontBlocker] OpenBlockScreen start");

      BlockScreenPluginHelpers.Block(LocalResources.ErrorMessageNoConnectionWithFdm);
      // AutoReset is off so the handler restarts the timer itself, which means a slow shouldBlock
      // call never overlaps the next tick.
      var timer = new System.Timers.Timer { Interval = retryInterval.TotalMilliseconds, AutoReset = false };
      timer.Elapsed += (sender, args) =>
                       {
                         var mustRetry = true;
                         // If shouldBlock throws, mustRetry stays true and the screen stays up for
                         // another round.
                         try
                         {
                           mustRetry = shouldBlock();
                         }
                         catch (Exception ex)
                         {
                           PluginContext.Log.Info(string.Format("[{0}] {1} timer threw an exception {2}", "FrontBlocker", nameof(OpenBlockScreen), ex));
                         }
                         if (mustRetry)
                         {
                           timer.Start();
                         }
                         else
                         {
                           errorState = 0;
                           BlockScreenPluginHelpers.Unblock();
                           timer.Dispose();
                         }
                       };
      timer.Start();
    }
  }
}
