using Priletor.Online.Models.ResultModels;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	/// <summary>
	/// Specifications can differ by location, so the location is part of the lookup.
	/// </summary>
	public interface IResultSpecificationLogic
	{
		/// <summary>
		/// Retrieves the result specification for a given analysis code and analyte based on location code.
		/// </summary>
		/// <param name="locationCode">Current location code.</param>
		/// <param name="analysisCode">The analysis code.</param>
		/// <param name="analyte">The analyte.</param>
		Task<ResultSpecificationModel> GetResultSpecification(string locationCode, string analysisCode, string analyte);

		/// <summary>
		/// Retrieves the result specification for a given sample, analysis test and analyte.
		/// </summary>
		/// <param name="sampleId">The sample number.</param>
		/// <param name="locationCode">The location code, if any.</param>
		/// <param name="analysisCode">The analysis code.</param>
		/// <param name="analyte">The analyte.</param>
		Task<ResultSpecificationModel> GetResultSpecification(string sampleId, string locationCode,
			string analysisCode, string analyte);
	}
}
