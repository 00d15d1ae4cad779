/*
 * Abstract base that gives entities an integer Id, a creation time and optional creator, and an
 * optional update time and updater.
 */
using System;

namespace Priletor.Online.Models
{
    public abstract class BaseModel
    {
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
