using System;
using System.Data;
using Dapper;
using Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// The dashboard's summary tiles, before anything reaches a database.
	/// </summary>
	public class SummaryTileTests
	{
		[Fact]
		public void MakingATileLeavesDateTimeParametersWithTheirTime()
		{
			new TestCountByDepartmentTile(null, null);

#pragma warning disable 618
			Assert.Equal(DbType.DateTime, SqlMapper.LookupDbType(typeof(DateTime), "ToDate", false, out _));
#pragma warning restore 618
		}
	}
}
