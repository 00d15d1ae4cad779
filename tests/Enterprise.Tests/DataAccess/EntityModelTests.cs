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
			// The context's static constructor loads the assembly's DbConfiguration first, as in the program.
			RuntimeHelpers.RunClassConstructor(contextType.TypeHandle);
			var context = FormatterServices.GetUninitializedObject(contextType);
			var builder = new DbModelBuilder();
			contextType.GetMethod("OnModelCreating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, new object[] { builder });
			var model = builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008")).Compile();
			return model.CreateObjectContext<ObjectContext>(new SqlConnection()).MetadataWorkspace;
		}

		private static EntitySet Table(MetadataWorkspace workspace, string entityName)
		{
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
			var sets = typeof(IPriletorDB).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
				.Select(p => p.PropertyType.GetGenericArguments()[0].Name).ToList();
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
			Assert.Equal("", inventories.Schema);
			Assert.Contains("ITEMCODE", inventories.ElementType.Properties.Select(p => p.Name));
			Assert.Equal("CIM_COLLECTIONGROUPS", Table(workspace, nameof(CollectionGroup)).Table);
		}
	}
}
