/*
 * Holds one deployment choice (a key, a selected flag, an overwrite flag and an optional exclusion
 * marker) and converts it to and from a single string. Serialize joins the parts with the
 * two-character separator "|}". Deserialize reverses this by looking at the last segment to decide
 * whether an exclusion marker is present. The key is the only part that may contain the separator,
 * because Deserialize rejoins every leading segment into it.
 */
namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SelectiveDeploymentOptionDTO
    {
        #region Properties

        private string _uniqueKey;
        private bool _selected;
        private bool _forceOverwrite;
        private bool _excluded;
        private string _excludedBy;
        private bool _nameExcluded;

        public string UniqueKey
        {
            get => _uniqueKey;
            set => _uniqueKey = value;
        }

        public bool Selected
        {
            get => _selected;
            set => _selected = value;
        }

        public bool ForceOverwrite
        {
            get => _forceOverwrite;
            set => _forceOverwrite = value;
        }

        public bool Excluded
        {
            get => _excluded;
            set => _excluded = value;
        }

        public string ExcludedBy
        {
            get => _excludedBy;
            set => _excludedBy = value;
        }

        public bool NameExcluded
        {
            get => _nameExcluded;
            set => _nameExcluded = value;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Produces key|}selected|}force with an optional fourth segment. Excluded wins over
        /// NameExcluded, so at most one marker is written. Example: key "a", Selected true,
        /// ForceOverwrite false and ExcludedBy "x" give "a|}true|}false|}Excluded=x". A null
        /// ExcludedBy is written as "Excluded=" and reads back as an empty string.
        /// </summary>
        public string Serialize()
        {
            var result = new List<string>
            {
                UniqueKey,
                Selected ? "true" : "false",
                ForceOverwrite ? "true" : "false"
            };
            if (Excluded)
            {
                result.Add("Excluded=" + ExcludedBy);
            }
            else if (NameExcluded)
            {
                result.Add("NameExcluded");
            }

            return string.Join("|}", result);
        }

        /// <summary>
        /// Null or empty input returns a DTO with all defaults. The flags are counted from the end,
        /// so a key such as "a|}b" survives: "a|}b|}true|}false" splits into four segments, the
        /// first two are rejoined as the key, and the last two become Selected and ForceOverwrite.
        /// Any flag text other than exactly "true" reads as false.
        /// </summary>
        public static SelectiveDeploymentOptionDTO Deserialize(string data)
        {
            var dto = new SelectiveDeploymentOptionDTO();
            if (!string.IsNullOrEmpty(data))
            {
                var items = data.Split(new string[] { "|}" }, StringSplitOptions.None);

                if (items[items.Length - 1].StartsWith("Excluded="))
                {
                    dto.UniqueKey = string.Join("|}", items.Take(items.Length - 3));
                    dto.Selected = items[items.Length - 3] == "true";
                    dto.ForceOverwrite = items[items.Length - 2] == "true";

                    var itemData = items[items.Length - 1].Split(new string[] { "=" }, StringSplitOptions.None);
                    dto.Excluded = true;
                    dto.ExcludedBy = itemData[1];
                }
                else if (items[items.Length - 1].StartsWith("NameExcluded"))
                {
                    dto.UniqueKey = string.Join("|}", items.Take(items.Length - 3));
                    dto.Selected = items[items.Length - 3] == "true";
                    dto.ForceOverwrite = items[items.Length - 2] == "true";
                    dto.NameExcluded = true;
                }
                else
                {
                    dto.UniqueKey = string.Join("|}", items.Take(items.Length - 2));
                    dto.Selected = items[items.Length - 2] == "true";
                    dto.ForceOverwrite = items[items.Length - 1] == "true";
                }
            }

            return dto;
        }

        #endregion Methods
    }
}
