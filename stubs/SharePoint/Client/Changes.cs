// Stand-in for the change log part of Microsoft.SharePoint.Client (ChangeQuery, ChangeToken, Change,
// ChangeItem, ChangeList, ChangeCollection): GetChanges reads the store's change log. A token reads
// "1;3;<list or site id>;<ticks>;<change number>" like a server's.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public enum ChangeType { NoChange, Add, Update, DeleteObject, Rename, MoveAway, MoveInto, Restore, RoleAdd, RoleDelete, RoleUpdate, AssignmentAdd, AssignmentDelete, MemberAdd, MemberDelete, SystemUpdate, Navigation, ScopeAdd, ScopeDelete, ListContentTypeAdd, ListContentTypeDelete, Dirty, Activity }

    public class ChangeToken
    {
        public string StringValue { get; set; }
        internal long Number => StringValue == null ? 0 : long.Parse(StringValue.Split(';')[4]);
        internal long Ticks => StringValue == null ? 0 : long.Parse(StringValue.Split(';')[3]);
        internal static ChangeToken Of(ChangeData c, Guid scope) => new ChangeToken { StringValue = $"1;3;{scope};{c.Time.Ticks};{c.Token}" };
    }

    public class ChangeQuery
    {
        public ChangeQuery(bool allChangeObjectTypes, bool allChangeTypes)
        {
            // The library constructor also sets its other object and change flags, such as users,
            // groups, views, content types and alerts; this stub has only the flags listed here.
            Item = List = Web = Folder = File = Site = Field = allChangeObjectTypes;
            Add = Update = DeleteObject = Rename = Move = Restore = SystemUpdate = allChangeTypes;
        }
        public bool Item { get; set; }
        public bool List { get; set; }
        public bool Web { get; set; }
        public bool Folder { get; set; }
        public bool File { get; set; }
        public bool Site { get; set; }
        public bool Field { get; set; }
        public bool Add { get; set; }
        public bool Update { get; set; }
        public bool DeleteObject { get; set; }
        public bool Rename { get; set; }
        public bool Move { get; set; }
        public bool Restore { get; set; }
        public bool SystemUpdate { get; set; }
        public long FetchLimit { get; set; } = 1000;
        public ChangeToken ChangeTokenStart { get; set; }
        public ChangeToken ChangeTokenEnd { get; set; }
    }

    internal static class Changes
    {
        internal static IEnumerable<Func<ClientContext, Change>> Read(SiteData site, ChangeQuery q, Guid? webId, Guid? listId)
        {
            bool ObjectWanted(string t) => t == "Item" ? q.Item : t == "List" ? q.List : t == "Web" ? q.Web : t == "Field" ? q.Field : t == "File" ? q.File : t == "Folder" ? q.Folder : q.Site;
            bool TypeWanted(string t) => t == "Add" ? q.Add : t == "Update" ? q.Update : t == "DeleteObject" ? q.DeleteObject : t == "Rename" ? q.Rename : t.StartsWith("Move") ? q.Move : t == "Restore" ? q.Restore : q.SystemUpdate;
            long start = q.ChangeTokenStart?.StringValue == null ? 0 : q.ChangeTokenStart.Number;
            long startTicks = q.ChangeTokenStart?.StringValue == null ? 0 : q.ChangeTokenStart.Ticks;
            long end = q.ChangeTokenEnd?.StringValue == null ? long.MaxValue : q.ChangeTokenEnd.Number;
            var scope = listId ?? site.Id;
            return site.Changes
                .Where(c => c.Token > start && c.Token <= end && c.Time.Ticks >= startTicks)
                .Where(c => (webId == null || c.WebId == webId) && (listId == null || c.ListId == listId))
                .Where(c => ObjectWanted(c.ObjectType) && TypeWanted(c.ChangeType))
                .Take((int)Math.Min(q.FetchLimit <= 0 ? 1000 : q.FetchLimit, int.MaxValue))
                .Select(c => (Func<ClientContext, Change>)(ctx => c.ObjectType == "Item" ? new ChangeItem(ctx, c, scope) : c.ObjectType == "List" ? new ChangeList(ctx, c, scope) : new Change(ctx, c, scope)))
                .ToList();
        }
    }

    public class ChangeCollection : ClientObjectCollection<Change>
    {
        internal ChangeCollection(ClientContext ctx, IEnumerable<Func<ClientContext, Change>> changes) : base(ctx, () => changes.Select(f => f(ctx))) { }
    }

    public class Change : ClientObject
    {
        internal readonly ChangeData D;
        internal Change(ClientContext ctx, ChangeData d, Guid scope) : base(ctx) { D = d; ChangeToken = ChangeToken.Of(d, scope); }
        public ChangeToken ChangeToken { get; }
        public ChangeType ChangeType => (ChangeType)Enum.Parse(typeof(ChangeType), D.ChangeType);
    }

    public class ChangeItem : Change
    {
        internal ChangeItem(ClientContext ctx, ChangeData d, Guid scope) : base(ctx, d, scope) { }
        public int ItemId => D.ItemId;
    }

    public class ChangeList : Change
    {
        internal ChangeList(ClientContext ctx, ChangeData d, Guid scope) : base(ctx, d, scope) { }
    }
}
