// Stand-in for Machina's game network monitor, which no registry serves. It captures nothing:
// whoever plays the game's part (a test, or a try) invokes MessageReceived or MessageSent.
using System;

namespace Machina.FFXIV
{
    public class FFXIVNetworkMonitor
    {
        public Action<string, long, byte[]> MessageReceived;
        public Action<string, long, byte[]> MessageSent;

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
