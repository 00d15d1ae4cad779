/*
 * Upper-case names of three states: persisted, retired and transient.
 */
namespace Priletor.Online.Common.Constants
{
    public static class StateType
    {
        public const string Persisted = "PERSISTED";
        public const string Retired = "RETIRED";
        public const string Transient = "TRANSIENT";
    }
}
