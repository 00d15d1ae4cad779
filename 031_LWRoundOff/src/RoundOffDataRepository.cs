using System.Data;

namespace LWRoundOff
{
    /// <summary>
    /// Process-wide tables that a caller may preload (ANALYTES, SYSMGR) so that the rounding
    /// engine answers from memory before it goes to the database.
    /// </summary>
    public class RoundOffDataRepository
    {
        static RoundOffDataRepository theRoundOffDataRepository = null;
        static object instanceLock = new object();

        private RoundOffDataRepository()
        {
            TheRoundOffDataRepository = new DataSet();
        }

        public DataSet TheRoundOffDataRepository
        {
            get;
            private set;
        }

        public static RoundOffDataRepository Instance()
        {
            if (theRoundOffDataRepository == null)
            {
                lock (instanceLock)
                {
                    if (theRoundOffDataRepository == null)
                    {
                        theRoundOffDataRepository = new RoundOffDataRepository();
                    }
                }
            }

            return theRoundOffDataRepository;
        }
    }
}
