/*
 * Tests three models: an inventory upload link copied into an upload row, a batch prompt parameter
 * read by XmlSerializer, and a sample status model that calls ModelChanged on edits.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.Tiles;
using Xunit;

namespace Enterprise.Tests.Models
{
	public class UploadAndBatchModelTests
	{
		/// <summary>
		/// A minimal IEntityUpload with plain auto-properties, so the test sees exactly what
		/// PopulateEntity writes.
		/// </summary>
		private class UploadRow : IEntityUpload
		{
			public int Id { get; set; }
			public int UploadId { get; set; }
			public int DocumentTypeId { get; set; }
			public int ParentId { get; set; }
			public int OrderNumber { get; set; }
			public DateTime CreatedOn { get; set; }
			public int? CreatedBy { get; set; }
			public DateTime? UpdatedOn { get; set; }
			public int? UpdatedBy { get; set; }
		}

		[Fact]
		public void UploadLinkStampsTheUpdateOnlyWhenItsOrderOrTargetChanges()
		{
			var row = new UploadRow { UploadId = 7, DocumentTypeId = 2, ParentId = 3, OrderNumber = 1 };
			var link = new InventoryUploadModel { UploadId = 7, DocumentTypeId = 2, InventoryId = 3, OrderNumber = 1, UpdatedBy = 9, UpdatedOn = new DateTime(2024, 1, 2) };

			// Every field already matches, so the row's UpdatedBy stays null.
			link.PopulateEntity(row);
			Assert.Null(row.UpdatedBy);

			// A changed order number makes PopulateEntity copy it and stamp UpdatedBy with the
			// link's 9; the link's ParentId reads its InventoryId, 3.
			link.OrderNumber = 0;
			link.PopulateEntity(row);
			Assert.Equal(0, row.OrderNumber);
			Assert.Equal(9, row.UpdatedBy);
			Assert.Equal(3, link.ParentId);
		}

		[Fact]
		public void BatchPromptParameterReadsItsTypeAndSwitchFromXml()
		{
			var xml = "<Parametr PARAMETERTYPE=\"number\" Switch=\"TRUE\" PROMPT=\"Volume\" />";
			var parameter = (Parametr)new XmlSerializer(typeof(Parametr)).Deserialize(new StringReader(xml));

			Assert.Equal(LogBatchParameterTypeEnum.Number, parameter.type);
			// The attribute "number" maps to the enum, and Type gives it back in upper case.
			Assert.Equal("NUMBER", parameter.Type);
			Assert.True(parameter._switch);
			// Switch parses its text as a boolean, so "yes" throws FormatException.
			Assert.Throws<FormatException>(() => parameter.Switch = "yes");
		}

		[Fact]
		public void SampleStatusReportsAChangeOnlyWhenAValueDiffers()
		{
			var changes = 0;
			var status = new UpdateSampleStatusModel { CurrentState = "LOGGED" };
			status.ModelChanged = () => changes++;

			// Setting the same value raises nothing; a new validator and a value differing only in
			// case each count once, giving 2.
			status.CurrentState = "LOGGED";
			status.Validator = "AB";
			status.CurrentState = "logged";

			Assert.Equal(2, changes);
		}
	}
}
