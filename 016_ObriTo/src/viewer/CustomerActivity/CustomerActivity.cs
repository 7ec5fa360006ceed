/*
 * Holds three settable string fields, op, connection_id and type, with no behaviour.
 */
namespace ObriTo
{
    public class UpdateCustomerActivity
    {
        public string op { get; set; }
        public string connection_id { get; set; }
        public string type { get; set; }
    }
       
    
}
