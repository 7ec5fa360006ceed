/*
 * Declares ScheduledData, which has no members beyond an empty public constructor.
 */
namespace ObriTo
{
    public class ScheduledData
    {
        //Constructors
        public ScheduledData()
        {
            
        }
    }
}
