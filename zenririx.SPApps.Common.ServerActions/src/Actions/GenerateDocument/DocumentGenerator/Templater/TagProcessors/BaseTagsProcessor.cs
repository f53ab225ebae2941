using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors
{
    /// <summary>
    /// Base implementation of <see cref="ITagsProcessor"/>.
    /// </summary>
    public abstract class BaseTagsProcessor : ITagsProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTagsProcessor"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="globalScope">Initial scope.</param>
        public BaseTagsProcessor(SupportedTags name, List<List<ScopeData>> globalScope)
        {
            this.Name = name;
            // Starts at 1, so the first generated unique name ends in 1.
            this.Index = 1;
            this.GlobalScope = globalScope;
        }

        /// <summary>
        /// Gets an index used for creating the unique tags.
        /// </summary>
        protected int Index { get; set; }

        /// <summary>
        /// Gets the name of processors supported tags.
        /// </summary>
        protected SupportedTags Name { get; set; }

        /// <summary>
        /// Gets the global scope.
        /// </summary>
        /// <value>
        /// The global scope.
        /// </value>
        protected List<List<ScopeData>> GlobalScope { get; set; }

        /// <summary>
        /// Gets the scope.
        /// </summary>
        /// <param name="tagScopeName">Name of the scope.</param>
        /// <param name="scope">The scope.</param>
        /// <returns>Scope.</returns>
        public virtual List<ScopeData> GetScope(string tagScopeName, List<ScopeData> scope)
        {
            // Default keeps the given scope unchanged; overrides can narrow or replace it for
            // nested tags.
            return scope;
        }

        /// <summary>
        /// Gets the processed tag name.
        /// </summary>
        /// <returns>Processed name.</returns>
        public abstract string Process(string tag, string tagName, List<ScopeData> currentScope);

        /// <summary>
        /// Determines whether this instance can process the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>true/false.</returns>
        public abstract bool CanProcess(string tag);

        /// <summary>
        /// Gets the placeholder.
        /// </summary>
        /// <param name="delimiter">The delimiter.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>Tag placeholder.</returns>
        protected string GetPlaceholder(string delimiter, string tag)
        {
            return Delimiters.StartDelimiter + delimiter + tag + Delimiters.EndDelimiter;
        }

        /// <summary>
        /// Gets a new unique name for the  Tag.
        /// </summary>
        /// <returns>
        /// Unique name.
        /// </returns>
        public string GetNewUniqueTagName()
        {
            // Post-increment returns the current index and advances it, e.g. index 1 gives the tag
            // string followed by 1, then 2 next time, so names never repeat within one instance.
            return StringEnum.GetStringValue(Name) + Index++;
        }
    }
}
