using LordeFen;
using Xunit;

namespace LordeFen.Tests
{
    public class PredefinedGlobalEventsTests
    {
        // The event names carry the prefix read after the singleton exists (ReadGlobalEventPrefix sets it later).
        [Fact]
        public void EventNamesUseThePrefixReadAfterTheInstanceExists()
        {
            PredefinedGlobalEvents events = PredefinedGlobalEvents.GetInstance;
            PredefinedGlobalEvents.PrefixForGlobalEvents = "HD";

            Assert.Equal(@"Global\HDavcodeEventDcompleted", events.EVENT_AVCODE_EVENT_DCOMPLETED);
            Assert.Equal(@"Global\HDVirtualMonitorDriverModifiedEvent", events.EVENT_TO_SUITE_VM_MODIFIED);
        }
    }
}
