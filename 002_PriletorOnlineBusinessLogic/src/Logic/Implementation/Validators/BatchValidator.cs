/*
 * Checks a batch model against its batch configuration in two ways. Attachments, parameters and
 * special-info entries whose names are absent from the configured prompts throw a
 * ValidationException unless the matching allowUnspecified flag is set. Parameter values are
 * checked by ParamsValidate, whose result becomes the returned bool, so an unknown name throws but
 * a bad value only yields false. The picklist query service is used only for picklist-typed
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.BatchesModels;
using Parametr = Priletor.Online.Models.BatchesModels.Parametr;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    public class BatchValidator : IBatchValidator
    {
        private readonly IPickListQueries _listQueries;

        public BatchValidator(IPickListQueries listQueries)
        {
            _listQueries = listQueries;
        }

        /// <summary>
        /// The checks run in a fixed order: documents, parameter names, parameter values, then
        /// special infos. Because the special-info check runs after ParamsValidate, it can still
        /// throw when parameter values have already failed.
        /// </summary>
        public async Task<bool> Validate(LogBatchConfigModel config , LogBatchBaseModel model) 
        {
            //document validation declaration
            var prompts = config?.DocObjectPrompts?.Select(sf => sf.Prompt).ToArray();
            // A missing or empty prompt list skips the check entirely, so a configuration with no
            // document prompts accepts any attachment.
            if (prompts is not null && prompts?.Any() is true)
            {
                //what if documents are added
                var added = model.AttachmentsDiff?.Added?.Select(val => val.Description) ?? new List<string>();
                // Only added attachments are compared, by description; for example prompts
                // {Invoice} and added {Invoice, Photo} leave {Photo}, which throws unless
                // unspecified documents are allowed.
                var differenceAdded = added.Except(prompts);
                //checking difference if some add documents are not in configuration documents
                if (!config.allowUnspecifiedDocuments && differenceAdded.Any())
                    throw new ValidationException("Unspecified attachment are not allowed");
            }

            //parmaters validation declaration
            var configParams = config?.Parameters?.Select(pr => pr.Prompt).ToArray();
            // Membership here matches configuration by prompt name, as ParamsValidate does.
            if (configParams != null && configParams.Any())
            {
              
                //checking all specified params are exits in configuratoin
                var paramNames = model.Parameters.Select< GroupParameter, string>(pr => pr.ParamName).ToArray();;
                // For example configured prompts {Lot, Grade} and model names {Lot, Color} leave
                // Color, so this throws when unspecified parameters are disallowed.
                if (!config.allowUnspecifiedParams && paramNames.Except(configParams).ToArray().Any())
                    throw new ValidationException("Unspecified parameters are not allowed");
            }
            
            //values validation for input params from model
            var modelParams = await ParamsValidate(config?.Parameters , model.Parameters);
            
            //special info validation declaration
            var specInfoPrompts = config?.SpecInfoPrompts?.Select(sr => sr.Prompt).ToArray();
            if (specInfoPrompts is not null && specInfoPrompts.Any())
            {
                //special require logic fot model
                var distinctModelSpec = model.SpecFields?.Select(pr => pr.FormName).Distinct().ToArray();
                //checking all specified special info are exits in configuration
                if (!config.allowUnspecifiedSpecialInfos)
                {
                    // If the model has no special fields, distinctModelSpec is null and nothing is
                    // thrown.
                    var differenceSpec = distinctModelSpec?.Except(specInfoPrompts);
                    if (differenceSpec is not null && differenceSpec.Any())
                        throw new ValidationException("Unspecified special info are not allowed");
                }
            }

            return modelParams;
        }

        /// <summary>
        /// Each model parameter is checked against the first configured parameter whose prompt
        /// equals its name exactly, case included. Parameters with no match, or whose configuration
        /// turns validation off, are skipped. The first failing value returns false at once, so
        /// later parameters, including their picklist lookups, are not checked.
        /// </summary>
        private async Task<bool> ParamsValidate(Parametr[] configParams , IEnumerable<GroupParameter> modelParams)
        {
            foreach (var modelParam in modelParams)
            {
                var modelHasSameName = configParams?.FirstOrDefault(pr => string.Equals(pr.Prompt, modelParam.ParamName));
                if (modelHasSameName is not null && modelHasSameName.ParameterValidation.validate)
                {
                    switch (modelHasSameName.type) {
                        case LogBatchParameterTypeEnum.Text:
                        {
                            // The value must not exceed Maxlength characters, and when UpperC is
                            // set it must already be upper case: with Maxlength 5, "AB12" passes,
                            // "Ab12" fails on case and "ABCDEF" on length.
                            if (!(modelParam.ParamValue.Length <=
                                   modelHasSameName.ParameterValidation.TextParams.Maxlength
                                   && (!modelHasSameName.ParameterValidation.TextParams.UpperC ||
                                       modelParam.ParamValue.ToUpperInvariant()
                                           .Equals(modelParam.ParamValue, StringComparison.InvariantCulture))))
                                return false;
                            break;
                        }
                        case LogBatchParameterTypeEnum.Number:
                        {
                            // Empty, non-numeric or out-of-range text returns false. Both bounds
                            // are inclusive, so with Min 1 and Max 10, 10 passes and 11 fails.
                            if (!(int.TryParse(modelParam.ParamValue, out var number)
                                   && number <= modelHasSameName.ParameterValidation.NumberParams.Max
                                   && number >= modelHasSameName.ParameterValidation.NumberParams.Min))
                                return false;
                            break;
                        }
                        case LogBatchParameterTypeEnum.Date:
                        {
                            // Parsing uses the current culture, as BatchLogic does for date
                            // parameters; empty or unparseable text returns false. A bound left
                            // empty (null) limits nothing.
                            if (!(DateTime.TryParse(modelParam.ParamValue, out var parsedValue)
                                   && (parsedValue <=
                                   (modelHasSameName.ParameterValidation.DateParams.MaxDate ?? DateTime.MaxValue))
                                   &&
                                   (parsedValue >= (modelHasSameName.ParameterValidation.DateParams.MinDate ?? DateTime.MinValue))))
                                return false;
                            break;
                        }
                        case LogBatchParameterTypeEnum.PickList:
                        {
                            // The picklist named by the configured parameter's Value is fetched
                            // for every matching parameter, and the entered value must be one of
                            // its entries.
                            var picklist = await _listQueries.GetSpecifiedPickListAsync(modelHasSameName.Value);
                            if (!picklist.Contains(modelParam.ParamValue))
                                return false;
                            break;
                        }
                        default:
                            // A parameter type not handled above throws rather than passing
                            // silently.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // Also reached when there are no model parameters or no configured parameters.
            return true;
        }
    }
}
