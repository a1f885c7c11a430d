/*
 * Credit entry: name, contact and texture created, each empty rather than null by default.
 */
namespace RalreRel.Services
{
    public class CreditPerson
    {
        public string name { get; set; } = string.Empty;
        public string contact { get; set; } = string.Empty;
        public string texture_created { get; set; } = string.Empty;
    }
}
