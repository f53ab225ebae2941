/*
 * Base for using-blocks that scope the logger's current item. Disposal through IDisposable calls
 * the virtual Dispose, which by default clears the item with SetCurrentItem(null).
 */
using System;

namespace zenririx.SPApps.Common.ServerActions
{
    public abstract class ExecutionLogScopeBase : IDisposable
    {
        private readonly IActionHistoryLogger logger;
        public ExecutionLogScopeBase(IActionHistoryLogger logger)
        {
            this.logger = logger;
        }
        protected IActionHistoryLogger Logger
        {
            get
            {
                return logger;
            }
        }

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
