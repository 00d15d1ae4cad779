/*
 * Holds one entity object with column-to-value pairs, matched by WFEntityColumnModelComparer
 * rather than by reference.
 */
using CalroTec.Utils.Mappings;
using System.Collections.Generic;

namespace CalroTec.Models
{
    internal class AdditionalChangesModel
    {
        public AdditionalChangesModel()
        {
            Pairs = new Dictionary<WFEntityColumnModel, object>(new WFEntityColumnModelComparer());
        }

        public Dictionary<WFEntityColumnModel, object> Pairs { get; private set; }

        public object Entity { get; set; }
    }
}
