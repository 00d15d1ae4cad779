/*
 * Parses a result-type string into a pick-list specification. Null or empty input allows free
 * input. A "PICKLIST-" prefix gives a named list, a "LIST-" prefix gives inline items, and EXC or
 * INC sets free input.
 */
using System.Text.RegularExpressions;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class PickListConverter
    {
        private const string REG_EXP_RLT_TYPE = @"^(PICK)?LIST-(EXC|INC):(.+)?$";

        public static SpecifiedPickListModel ToSpecifiedPickListModel(string rltType)
        {
            var model = new SpecifiedPickListModel();

            if (string.IsNullOrEmpty(rltType))
            {
                model.FreeInput = true;
            }
            else
            {
                var matchList = Regex.Match(rltType, REG_EXP_RLT_TYPE);

                if (matchList.Success)
                {
                    if (matchList.Groups[1].Value == "PICK")
                    {
                        model.Name = matchList.Groups[3].Value;
                    }
                    else
                    {
                        // Items are split on '|', so "LIST-INC:a|b" gives items a and b with free
                        // input allowed.
                        model.Items = matchList.Groups[3].Value.Split('|');
                    }

                    model.FreeInput = matchList.Groups[2].Value == "INC";
                }
            }

            return model;
        }
    }
}
