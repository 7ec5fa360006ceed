/*
 * Carries two integers, protocol and con, as public settable properties.
 */
namespace ObbeZa
{
    public class LanSecondJson
    {
        public int protocol { get; set; }

        public int con { get; set; }
    }
}
