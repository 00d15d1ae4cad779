/*
 * Holds an AcceptAllTypes flag, false by default, and an untyped type list; Types returns that
 * live list for adding entries.
 */
using System.Collections;

namespace JalvoNix
{
    public class TypeFilter
    {
        bool acceptAllTypes;
        public bool AcceptAllTypes
        {
            get { return acceptAllTypes; }
            set { acceptAllTypes = value; }
        }
        ArrayList types = new ArrayList();

        public ArrayList Types
        {
            get { return types; }
        }
    }
}
