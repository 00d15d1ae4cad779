/*
 * Carries one event record: its type and time, the machine, program and user involved, two detail
 * texts and an active session count.
 */
using System;

namespace Priletor.Online.Models
{
    public class SecurityLogModel
    {
        public long Hsec { get; set; }

        public string EventType { get; set; }

        public DateTime EventDate { get; set; }

        public string MachineId { get; set; }

        public string ProgramId { get; set; }

        public string UserId { get; set; }

        public string DetailFirst { get; set; }

        public string DetailSecondary { get; set; }

        public int ActiveSessions { get; set; }
    }
}
