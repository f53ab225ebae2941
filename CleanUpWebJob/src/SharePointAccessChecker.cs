/*
 * Probes a SharePoint web through a client context that this class owns and disposes. A single
 * Title load decides whether the web is reachable, and the result is cached for the object's
 * lifetime. The list and field checks query the web and map every outcome, including exceptions,
 * to a bool.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;

sealed class SharePointAccessChecker : IDisposable
{
    private readonly ClientContext _context;
    private bool? _isValid;
    public SharePointAccessChecker(ClientContext context)
    {
        _context = context;
    }

    public bool CanAccessWeb()
    {
        // Only the first call makes a round trip; a failed check is cached as well.
        if (_isValid == null)
        {
            _isValid = IsClientContextValid();
        }

        return (bool)_isValid;
    }
    public void Dispose()
    {
        _context?.Dispose();
    }

    /// <summary>
    /// Returns false when a list with that root folder URL is found and true when none matches. An
    /// empty attribute or any exception also gives true, while an unreachable web gives false.
    /// </summary>
    public bool ListExists(string attribute)
    {
        if (string.IsNullOrEmpty(attribute))
        {
            return true;
        }

        if (!CanAccessWeb())
        {
            return false;
        }

        try
        {
            var lists = _context.LoadQuery(_context.Web.Lists.Where(l => l.RootFolder.ServerRelativeUrl == attribute));
            _context.ExecuteQueryRetry();

            return !(lists.Any() && lists.FirstOrDefault() != null);

        }
        catch
        {
            return true;
        }
    }
    public bool FieldExists(string attribute, string valueColumn)
    {
        if (string.IsNullOrEmpty(valueColumn))
        {
            return true;
        }

        if (!CanAccessWeb())
        {
            return false;
        }

        // From here on, false comes only when both the list and the column are found; a failing
        // column lookup throws at ExecuteQueryRetry and ends in the catch, which returns true.
        if (ListExists(attribute))
        {
            return true;
        }

        try
        {
            var targetedList = _context.LoadQuery(_context.Web.Lists.Where(l => l.RootFolder.ServerRelativeUrl == attribute));
            _context.ExecuteQueryRetry();

            if (!targetedList.Any() || targetedList.FirstOrDefault() == null)
            {
                return true;
            }

            var column = targetedList.FirstOrDefault().Fields.GetByInternalNameOrTitle(valueColumn);
            _context.Load(column);
            _context.ExecuteQueryRetry();
            return false;
        }
        catch
        {
            return true;
        }
    }
    private bool IsClientContextValid()
    {
        var isValid = false;
        try
        {
            var web = _context.Web;
            _context.Load(web, w => w.Title);
            _context.ExecuteQueryRetry();
            
            isValid = true;
        }
        catch (Exception)
        {
            // if there is an exception on Retrieving web then context is invalid
        }

        return isValid;
    }
}
