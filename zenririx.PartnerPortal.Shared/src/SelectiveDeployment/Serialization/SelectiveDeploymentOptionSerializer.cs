/*
 * Packs one SelectiveDeploymentOption into a pipe-separated string and parses it back. The layout
 * is key|selected|forceOverwrite, with each flag written as 1 or 0. An optional fourth field is
 * either 1-<ExcludedBy> or EXCLUDENAME:1. For example, key Docs, selected, excluded by X becomes
 * "Docs|1|0|1-X".
 */
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.SelectiveDeployment.Serialization
{
    public class SelectiveDeploymentOptionSerializer
    {
        const string SEPARATOR = "|";
        const string EXCLUDEDDATASEPARATOR = "-";
        const string NAMEEXCLUDEDATASEPARATOR = "EXCLUDENAME:";
        public static string Serialize(SelectiveDeploymentOption option)
        {
            var toSerialize = new List<string>
            {
                option.UniqueKey,
                option.Selected ? "1" : "0",
                option.ForceOverwrite ? "1" : "0"
            };

            //  Serialize exclusion data
            if (option.Excluded)
            {
                // Only one exclusion field is written. When Excluded is true, NameExcluded is not
                // recorded.
                toSerialize.Add($"1{EXCLUDEDDATASEPARATOR}{option.ExcludedBy}");
            }
            else if (option.NameExcluded)
            {
                toSerialize.Add($"{NAMEEXCLUDEDATASEPARATOR}1");
            }

            return string.Join(SEPARATOR, toSerialize);
        }

        public static SelectiveDeploymentOption Deserialize(string data)
        {
            // Null or empty input gives a default option: UniqueKey null and every flag false.
            var option = new SelectiveDeploymentOption();

            //  If entry empty return default option
            if (!string.IsNullOrEmpty(data))
            {
                // StringSplitOptions.None keeps empty fields, so field positions counted from the
                // end stay fixed even when the key is empty.
                var splittedData = data.Split(new string[] { SEPARATOR }, System.StringSplitOptions.None);

                //  Check if options are excluded
                if (splittedData[splittedData.Length - 1].StartsWith("1" + EXCLUDEDDATASEPARATOR))
                {
                    // Every field before the three trailing ones is rejoined with the pipe
                    // character, so a key that contains pipes survives. For example, "a|b|1|0|1-X"
                    // gives the key "a|b".
                    option.UniqueKey = string.Join(SEPARATOR, splittedData.Take(splittedData.Length - 3));
                    option.Selected = splittedData[splittedData.Length - 3] == "1";
                    option.ForceOverwrite = splittedData[splittedData.Length - 2] == "1";
                    
                    //  Deserialize exclusion data
                    var excludedInfos = splittedData[splittedData.Length - 1].Split(new string[] { EXCLUDEDDATASEPARATOR }, 2, System.StringSplitOptions.None);
                    // This is always true here, because the field was checked to start with "1-".
                    option.Excluded = excludedInfos[0] == "1";
                    // When ExcludedBy contains "-", everything after the first "-" is kept.
                    option.ExcludedBy = excludedInfos[1];
                }
                else if (splittedData[splittedData.Length - 1].StartsWith($"{NAMEEXCLUDEDATASEPARATOR}1"))
                {
                    option.UniqueKey = string.Join(SEPARATOR, splittedData.Take(splittedData.Length - 3));
                    option.Selected = splittedData[splittedData.Length - 3] == "1";
                    option.ForceOverwrite = splittedData[splittedData.Length - 2] == "1";

                    option.NameExcluded = true;
                }
                else
                {
                    // Parses the plain layout from the end. For example, "a|b|1|0" gives key
                    // "a|b", Selected true and ForceOverwrite false.
                    option.UniqueKey = string.Join(SEPARATOR, splittedData.Take(splittedData.Length - 2));
                    option.Selected = splittedData[splittedData.Length - 2] == "1";
                    option.ForceOverwrite = splittedData[splittedData.Length - 1] == "1";
                }
            }

            return option;
        }
    }
}
