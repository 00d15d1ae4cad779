/*
 * Pairs a privilege name with a boolean value.
 */
namespace Priletor.Online.Models
{
    public class PrivilegeModel
    {
        public string Name { get; set; }

        public bool Value { get; set; }
    }
}
