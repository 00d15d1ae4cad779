/*
 * Builds the Entity Framework models of the SQL Server and Oracle contexts without a database and
 * checks their table mappings. Compile runs a context's OnModelCreating through reflection on an
 * uninitialized instance and compiles the result. BuildModel turns that into metadata. Table walks
 * from a conceptual entity set through its mapping to the store table. The last test puts a
 * database claim on the thread principal and a time zone offset in the shared store, then checks
 * that failed saves leave a date as it was.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Threading;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;
using Xunit;

namespace Enterprise.Tests.DataAccess
{
	public class EntityModelTests
	{
		/// <summary>
		/// Runs the context's own OnModelCreating and compiles the model, as Entity Framework does
		/// on first use, without opening a connection.
		/// </summary>
		private static MetadataWorkspace BuildModel(Type contextType)
		{
			// The connection only supplies the provider, and the metadata workspace is all the
			// tests read.
			return Compile(contextType).CreateObjectContext<ObjectContext>(new SqlConnection()).MetadataWorkspace;
		}

		private static DbCompiledModel Compile(Type contextType)
		{
			// The context's static constructor loads the assembly's DbConfiguration first, as in the program.
			RuntimeHelpers.RunClassConstructor(contextType.TypeHandle);
			// The instance is created without running its constructor, so no connection is set up.
			// OnModelCreating only needs it as the target of the call.
			var context = FormatterServices.GetUninitializedObject(contextType);
			var builder = new DbModelBuilder();
			// OnModelCreating is protected, hence the lookup with NonPublic.
			contextType.GetMethod("OnModelCreating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, new object[] { builder });
			// Both contexts are compiled against SqlClient with manifest token 2008, while table
			// and column names still come from each context's own configuration.
			return builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008")).Compile();
		}

		private static EntitySet Table(MetadataWorkspace workspace, string entityName)
		{
			// Each Single expects exactly one container, one set per entity name and one mapping
			// with one fragment, so an entity split over several tables would make this throw.
			var conceptual = workspace.GetItems<EntityContainer>(DataSpace.CSpace).Single().EntitySets
				.Single(s => s.ElementType.Name == entityName);
			var mapping = workspace.GetItems<EntityContainerMapping>(DataSpace.CSSpace).Single().EntitySetMappings
				.Single(m => m.EntitySet == conceptual);
			return mapping.EntityTypeMappings.Single().Fragments.Single().StoreEntitySet;
		}

		[Fact]
		public void SqlServerModelMapsEveryContextSetToItsTable()
		{
			var workspace = BuildModel(typeof(MsSqlPriletorDB));

			var mapped = workspace.GetItems<EntityType>(DataSpace.CSpace).Select(t => t.Name).ToList();
			// Collects the element type names of every DbSet property declared on the context
			// interface.
			var sets = typeof(IPriletorDB).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
				.Select(p => p.PropertyType.GetGenericArguments()[0].Name).ToList();
			// The count of 74 pins the number of sets, so adding or removing a set means updating
			// it. Except then checks that each set has an entity type in the model.
			Assert.Equal(74, sets.Count);
			Assert.Empty(sets.Except(mapped));

			var inventories = Table(workspace, nameof(Inventory));
			Assert.Equal("CIM_Inventories", inventories.Table);
			Assert.Equal("dbo", inventories.Schema);
			Assert.Contains("Department", Table(workspace, nameof(Department)).ElementType.Properties.Select(p => p.Name));
			Assert.Equal("SAMPLE", Table(workspace, nameof(Sample)).Table);
		}

		[Fact]
		public void OracleModelUpperCasesNamesAndUsesNoSchema()
		{
			var workspace = BuildModel(typeof(OraclePriletorDB));

			var inventories = Table(workspace, nameof(Inventory));
			Assert.Equal("CIM_INVENTORIES", inventories.Table);
			// The Oracle mapping uses an empty schema where SQL Server uses dbo.
			Assert.Equal("", inventories.Schema);
			Assert.Contains("ITEMCODE", inventories.ElementType.Properties.Select(p => p.Name));
			Assert.Equal("CIM_COLLECTIONGROUPS", Table(workspace, nameof(CollectionGroup)).Table);
		}

		[Fact]
		public void ASaveRetriedAfterAFailedSaveWritesTheSameDatabaseTime()
		{
			// An offset of 60 minutes under a database name used only here. The claim set below
			// names the same database.
			TimeZoneInfoStore.Instance.Databases["ENTITY_MODEL_TEST"] = 60;
			var principal = Thread.CurrentPrincipal;
			// The previous principal is saved and restored in finally, so that other tests on this
			// thread keep theirs.
			Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("database", "ENTITY_MODEL_TEST") }));
			try
			{
				// A connection without a connection string fails on open, after the dates were shifted for the save.
				using (var db = new MsSqlPriletorDB(new SqlConnection(), Compile(typeof(MsSqlPriletorDB)), true))
				{
					// Attaching the entity and marking it Modified makes SaveChanges attempt an
					// update without loading it first.
					var user = new Userhead { Lastname = "L", Initials = "AB", Password = "P", Moddate = new DateTime(2020, 1, 1, 12, 0, 0) };
					db.Userheads.Attach(user);
					db.Entry(user).State = EntityState.Modified;

					Assert.ThrowsAny<Exception>(() => db.SaveChanges());
					Assert.ThrowsAny<Exception>(() => db.SaveChanges());
					// After two failed saves, Moddate still holds the value it was given. A retry
					// therefore starts from the same time rather than from a date shifted twice.
					Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), user.Moddate);
				}
			}
			finally
			{
				Thread.CurrentPrincipal = principal;
			}
		}
	}
}
