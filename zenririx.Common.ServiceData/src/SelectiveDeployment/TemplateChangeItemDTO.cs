/*
 * Describes one node in a tree of template changes, with its label, icon, change type, flags,
 * nested child items and conflicts. The selection, overwrite and exclusion fields match in name
 * those of SelectiveDeploymentOptionDTO. Items and Conflicts are created empty on first read, so
 * callers can add to them without a null check.
 */
namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    using System.Collections.Generic;

    public class TemplateChangeItemDTO
    {
        #region Properties

        private string _label;
        private string _uniqueKey;
        private string _icon;
        private string _changeType;
        private bool _forceOverwrite;
        private bool _selected;
        private bool _disabled;
        /// <summary>
        /// Kept as a raw int; this class gives its values no meaning and does no range checks.
        /// </summary>
        private int _actionTypes;
        /// <summary>
        /// Backing list for child nodes, which lets the tree nest to any depth; it stays null until
        /// Items is first read.
        /// </summary>
        private List<TemplateChangeItemDTO> _items;
        private List<ConflictDTO> _conflicts;
        private bool _automaticUncheck;
        private string _infoMessage;
        private bool _excluded;
        private string _excludedBy;
        private bool _nameExcluded;

        public string UniqueKey
        {
            get => _uniqueKey;
            set => _uniqueKey = value;
        }

        public string Label
        {
            get => _label;
            set => _label = value;
        }

        public string Icon
        {
            get => _icon;
            set => _icon = value;
        }

        public string ChangeType
        {
            get => _changeType;
            set => _changeType = value;
        }

        public bool ForceOverwrite
        {
            get => _forceOverwrite;
            set => _forceOverwrite = value;
        }

        public bool Selected
        {
            get => _selected;
            set => _selected = value;
        }

        public bool Disabled
        {
            get => _disabled;
            set => _disabled = value;
        }

        public int ActionTypes
        {
            get => _actionTypes;
            set => _actionTypes = value;
        }

        /// <summary>
        /// Reading this property never returns null: a missing list, including one cleared by
        /// setting null, is replaced with a new empty list that is kept.
        /// </summary>
        public List<TemplateChangeItemDTO> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<TemplateChangeItemDTO>();
                }

                return _items;
            }

            set => _items = value;
        }

        /// <summary>
        /// Same lazy creation as Items; assigning null only lasts until the next read.
        /// </summary>
        public List<ConflictDTO> Conflicts
        {
            get
            {
                if (_conflicts == null)
                {
                    _conflicts = new List<ConflictDTO>();
                }

                return _conflicts;
            }

            set => _conflicts = value;
        }

        public bool AutomaticUncheck
        {
            get => _automaticUncheck;
            set => _automaticUncheck = value;
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set => _infoMessage = value;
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
    }
}
