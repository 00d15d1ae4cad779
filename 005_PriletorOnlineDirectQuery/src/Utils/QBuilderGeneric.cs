using System;
using Dapper;
using Priletor.Online.DirectQueryLib.QueryBuilder;

namespace Priletor.Online.DirectQuery.Utils
{
    /// <summary> Generic Query builder. </summary>
    /// <typeparam name="TFilter"> Type of the filter. </typeparam>
    public abstract class QBuilderGeneric<TFilter> : QBuilder
        where TFilter : QFilter
    {
        #region Initialization (Fields & Constructor)

        /// <summary> Constructor. </summary>
        /// <param name="dynamicParameters">   dynamic parameters. </param>
        /// <param name="isOracle"> Whether or not target is ORACLE. </param>
        public QBuilderGeneric(DynamicParameters dynamicParameters, bool isOracle) : base(dynamicParameters, isOracle) { }

        #endregion

        #region Filters 

        /// <summary> Filter. </summary>
        TFilter filter = null;

        /// <summary> Gets the Filter associated with this query. </summary>
        /// <value> The filter. </value>
        public TFilter Filter => filter ?? (filter = (TFilter)GetFilter());

        /// <summary> Creates the typed filter. </summary>
        /// <returns> The new typed filter. </returns>
        protected abstract TFilter CreateTypedFilter();

        /// <summary> Creates a filter. </summary>
        /// <returns> The new filter. </returns>
        protected override QFilter CreateFilter()
        {
            return CreateTypedFilter();
        }

        #endregion
    }
}
