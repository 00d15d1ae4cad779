/*
 * Checks how save models gather errors. LoginModel collects each sample's entity errors under a
 * name that joins type and ID. SampleDetailsModel keeps its tuple errors in a separate list, and
 * its Errors throws.
 */
using System;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Xunit;

namespace Enterprise.Tests.Models
{
	public class SaveModelTests
	{
		[Fact]
		public void LoginErrorsGatherEverySampleAndOnlyCleanSamplesPassVerification()
		{
			var bad = new LoginSampleModel { SampleId = "S1" };
			bad.Errors.Add(new EntityValidationModel(EntityType.Sample, "No edit rights.", "S1"));
			var good = new LoginSampleModel { SampleId = "S2" };
			var model = new LoginModel { Samples = new[] { bad, good } };

			var error = Assert.Single(model.Errors);
			Assert.Equal("No edit rights.", error.Message);
			Assert.Equal("Sample|S1", error.Name);
			// A sample with any error fails verification, and one with none passes.
			Assert.False(bad.PassedVerification);
			Assert.True(good.PassedVerification);
		}

		[Fact]
		public void SampleDetailsErrorsAreReadThroughTheirOwnList()
		{
			var sample = new SampleDetailsSampleModel();
			sample.Errors.Add(Tuple.Create("analysis", "Analysis already exists"));
			var model = new SampleDetailsModel { Samples = new[] { sample } };

			// ToList forces the enumeration, which is when the exception is raised.
			Assert.Throws<NotSupportedException>(() => model.Errors.ToList());
			Assert.Equal("analysis", Assert.Single(model.SampleDetailsErrors).Item1);
		}
	}
}
