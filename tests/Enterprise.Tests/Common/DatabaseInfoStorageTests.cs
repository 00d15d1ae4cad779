/*
 * Checks the process-wide DatabaseInfoStorage. Added entries are deduplicated by name, keeping the
 * first, and are found only by their exact name. A lookup on an empty storage fails with a
 * communication error and leaves the storage empty.
 */
using Enterprise.Tests.LWPlatform033;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Exceptions;
using Xunit;

namespace Enterprise.Tests.Common
{
	/// <summary>
	/// Tests in the same xUnit collection do not run in parallel, which keeps other tests from
	/// using this singleton at the same time.
	/// </summary>
	[Collection(DialogsCollection.Name)]
	public class DatabaseInfoStorageTests
	{
		[Fact]
		public void TheFirstDatabaseOfANameIsKeptAndFoundByItsExactName()
		{
			DatabaseInfoStorage storage = DatabaseInfoStorage.Instance;
			// Clearing before and after keeps entries from other tests out of the count and leaves
			// nothing behind.
			storage.ClearDatabaseInfos();
			try
			{
				storage.AddDatabaseInfos(new[]
				{
					new DatabaseInfo { DatabaseName = "LAB", ConnectionString = "first" },
					new DatabaseInfo { DatabaseName = "LAB", ConnectionString = "second" },
					new DatabaseInfo { DatabaseName = "QA", ConnectionString = "qa" },
				});

				Assert.Equal(2, storage.GetAllDatabaseInfos().Count);
				Assert.Equal("first", storage.GetDatabaseInfo("LAB").ConnectionString);
				// Lookup is case-sensitive, so "lab" does not find "LAB".
				Assert.Null(storage.GetDatabaseInfo("lab"));
			}
			finally
			{
				storage.ClearDatabaseInfos();
			}
		}

		[Fact]
		public void WithoutTheAuthenticationServiceTheDatabaseListFailsWithACommunicationError()
		{
			DatabaseInfoStorage storage = DatabaseInfoStorage.Instance;
			storage.ClearDatabaseInfos();

			// With nothing stored, the lookup tries to obtain the list and throws when that fails.
			// The storage stays empty afterwards.
			var error = Assert.Throws<AuthenticationServiceException>(() => storage.GetDatabaseInfo("LAB"));

			Assert.Equal("communication_error", error.ErrorMessage.Error);
			Assert.True(storage.DatabaseInfosIsEmpty());
		}
	}
}
