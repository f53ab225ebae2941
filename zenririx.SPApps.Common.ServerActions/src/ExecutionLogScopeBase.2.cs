/*
 * Base for disposable scopes that share an action history logger.
 */
using zenririx.SPApps.Common.ServerActions;
using System;

namespace zenririx.SPApps.Common.ServerActions
{
    public abstract class ExecutionLogScopeBase : IDisposable
    {
        private readonly IActionHistoryLogger _logger;

        public ExecutionLogScopeBase(IActionHistoryLogger logger)
        {
            _logger = logger;
        }

        protected IActionHistoryLogger Logger => _logger;

        /// <summary>
        /// The explicit interface Dispose hands off to the protected virtual Dispose, so subclasses
        /// change the cleanup by overriding it; the base version clears the logger's current item.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        protected virtual void Dispose()
        {
            this.Logger.SetCurrentItem(null);
        }
    }    
}
