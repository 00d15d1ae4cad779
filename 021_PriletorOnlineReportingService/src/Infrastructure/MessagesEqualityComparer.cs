using System.Collections.Generic;
using Seagull.BarTender.Print;

namespace Priletor.Online.Reporting.Service.Infrastructure.Priletor.Online.Reporting.Service.Infrastructure
{
    /// <summary>
    /// Counts two BarTender messages as one when their texts are equal, so a repeated message is
    /// reported once.
    /// </summary>
    public class MessagesEqualityComparer : IEqualityComparer<Message>
    {
        public bool Equals(Message x, Message y)
        {
            return string.Equals(x.Text, y.Text);
        }

        public int GetHashCode(Message obj)
        {
            return obj.Text == null ? 0 : obj.Text.GetHashCode();
        }
    }
}
