/*
 * Plain data holders for virtual monitors: one records a monitor's index, driver index, position,
 * size, resolution text and device name; the other describes a monitor change with a bool Add
 * flag, position and size.
 */
namespace LordeFen
{
    public class VirtualMonitorClass
    {
        public int index;//Monitor Index order
        public int driverindex;//Driver Index order
        public int MonitorIndex;//Position of monitor
        public int MonitorWidth;//  width;
        public int MonitorHeight;//  height;
        public string MonitorRes;
        public string DeviceName ;

        public VirtualMonitorClass()
        {

        }
    }
   
    public class VirtualMonitorDataClass
    {
        public bool Add;
        public int MonitorIndex;
        public int MonitorWidth;
        public int MonitorHeight;
       
       
        public VirtualMonitorDataClass()
        {

        }
    }
}
