// Stand-in for the security part of Microsoft.SharePoint.Client: SecurableObject, role definitions and
// assignments, principals (User, Group), BasePermissions, over the store's principals and assignments.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public enum PrincipalType { User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8 }
    /// <summary>
    /// Only Administrator is defined here, while the library's enum also names Guest, Reader,
    /// Contributor, WebDesigner and Editor.
    /// </summary>
    public enum RoleType { Administrator = 5 }
    public enum PermissionKind
    {
        EmptyMask = 0, ManageLists = 12, AddAndCustomizePages = 19, ManageWeb = 31, FullMask = 65
    }

    public class BasePermissions
    {
        public long Low { get; set; }
        public long High { get; set; }
        internal static BasePermissions Full() => new BasePermissions { Low = -1, High = 0x7FFFFFFF };
        public bool Has(PermissionKind perm)
        {
            if (perm == PermissionKind.EmptyMask) return true;
            if (perm == PermissionKind.FullMask) return (High & 0x7FFF) == 0x7FFF && Low == -1;
            int bit = (int)perm - 1;
            return bit < 32 ? (Low & (1L << bit)) != 0 : (High & (1L << (bit - 32))) != 0;
        }
    }

    public abstract class SecurableObject : ClientObject
    {
        protected SecurableObject(ClientRuntimeContext ctx) : base(ctx) { }
        internal abstract List<RoleAssignmentData> Assignments { get; }
        internal abstract bool Unique { get; set; }
        public bool HasUniqueRoleAssignments => Unique;
        public RoleAssignmentCollection RoleAssignments => new RoleAssignmentCollection(Ctx, this);

        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            Ctx.Queue(() =>
            {
                if (Unique) return;
                // Copies the context web's assignments whatever the object's parent is, and
                // clearSubscopes is ignored, while the library copies the assignments of the
                // parent the object inherits from.
                var inherited = copyRoleAssignments ? Ctx.Web.Data.RoleAssignments.Select(a => new RoleAssignmentData { PrincipalId = a.PrincipalId, RoleDefinitionIds = a.RoleDefinitionIds.ToList() }).ToList() : new List<RoleAssignmentData>();
                Assignments.Clear();
                Assignments.AddRange(inherited);
                Unique = true;
            });
        }

        public virtual void ResetRoleInheritance() => Ctx.Queue(() => { Assignments.Clear(); Unique = false; });

        internal List<RoleAssignmentData> Effective => Unique ? Assignments : Ctx.Web.Data.RoleAssignments;
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        readonly SecurableObject owner;
        internal RoleAssignmentCollection(ClientContext ctx, SecurableObject owner) : base(ctx, () => owner.Effective.Select(a => new RoleAssignment(ctx, a))) { this.owner = owner; }
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            var ids = roleBindings.Definitions.Select(d => d.Id).ToList();
            var a = new RoleAssignmentData { PrincipalId = -1 };
            Ctx.Queue(() =>
            {
                a.PrincipalId = principal.Id;
                var existing = owner.Assignments.FirstOrDefault(x => x.PrincipalId == principal.Id);
                if (existing != null) existing.RoleDefinitionIds = existing.RoleDefinitionIds.Union(ids).ToList();
                else { a.RoleDefinitionIds = ids; owner.Assignments.Add(a); }
            });
            return new RoleAssignment(Ctx, a);
        }
        public RoleAssignment GetByPrincipal(Principal principalToFind) => new RoleAssignment(Ctx, owner.Effective.FirstOrDefault(a => a.PrincipalId == principalToFind.Id));
    }

    public class RoleAssignment : ClientObject
    {
        readonly RoleAssignmentData data;
        internal RoleAssignment(ClientContext ctx, RoleAssignmentData data) : base(ctx) { this.data = data; }
        internal override bool IsNull => data == null;
        public RoleDefinitionBindingCollection RoleDefinitionBindings => new RoleDefinitionBindingCollection(Ctx, data);
        public void Update() => Ctx.Queue(() => { });
    }

    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        readonly RoleAssignmentData data;
        internal readonly List<RoleDefinition> Definitions = new List<RoleDefinition>();
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context, null) { }
        internal RoleDefinitionBindingCollection(ClientContext ctx, RoleAssignmentData data) : base(ctx, null) { this.data = data; }
        IEnumerable<RoleDefinition> Current => data == null ? Definitions : data.RoleDefinitionIds.Select(id => new RoleDefinition(Ctx, Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => r.Id == id)));
        internal override IEnumerable<RoleDefinition> Source => Current;
        public void Add(RoleDefinition roleDefinition)
        {
            if (data == null) Definitions.Add(roleDefinition);
            else Ctx.Queue(() => { if (!data.RoleDefinitionIds.Contains(roleDefinition.Id)) data.RoleDefinitionIds.Add(roleDefinition.Id); });
        }
        public void RemoveAll()
        {
            if (data == null) Definitions.Clear(); else Ctx.Queue(() => data.RoleDefinitionIds.Clear());
        }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientContext ctx) : base(ctx, () => ctx.SiteData.RoleDefinitions.Select(r => new RoleDefinition(ctx, r))) { }
        public RoleDefinition GetByType(RoleType roleType) => new RoleDefinition(Ctx, Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => r.RoleTypeKind == (int)roleType));
    }

    public class RoleDefinition : ClientObject
    {
        readonly RoleDefinitionData d;
        internal RoleDefinition(ClientContext ctx, RoleDefinitionData d) : base(ctx) { this.d = d; }
        internal override bool IsNull => d == null;
        internal override void Validate() { if (Loaded && d == null) throw new ServerException("Permission level cannot be found.", "System.ArgumentException"); }
        public int Id => d.Id;
        public string Name { get => d.Name; set => d.Name = value; }
    }

    public class Principal : ClientObject
    {
        internal readonly PrincipalData D;
        internal Principal(ClientContext ctx, PrincipalData d) : base(ctx) { D = d; }
        internal override bool IsNull => D == null;
        internal override void Validate() { if (Loaded && D == null) throw new ServerException("User cannot be found.", "System.ArgumentException"); }
        public int Id => D.Id;
        public string LoginName => D.LoginName;
        public string Title { get => D.Title; set => D.Title = value; }
        /// <summary>
        /// Always false here, while the library returns the value stored for the principal.
        /// </summary>
        public bool IsHiddenInUI => false;
        public PrincipalType PrincipalType => D.IsGroup ? PrincipalType.SharePointGroup : D.LoginName != null && D.LoginName.StartsWith("c:0") ? PrincipalType.SecurityGroup : PrincipalType.User;
    }

    public class User : Principal
    {
        internal User(ClientContext ctx, PrincipalData d) : base(ctx, d) { }
        public string Email { get => D.Email; set => D.Email = value; }
        public bool IsSiteAdmin { get => D.IsSiteAdmin; set => D.IsSiteAdmin = value; }
        public GroupCollection Groups => new GroupCollection(Ctx, () => D == null ? throw new ServerException("User cannot be found.", "System.ArgumentException")
            : Ctx.SiteData.Principals.Where(p => p.IsGroup && p.Members.Contains(D.Id)));
    }

    public class Group : Principal
    {
        internal Group(ClientContext ctx, PrincipalData d) : base(ctx, d) { }
        public UserCollection Users => new UserCollection(Ctx, D);
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        readonly PrincipalData group;
        internal UserCollection(ClientContext ctx, PrincipalData group)
            : base(ctx, () => ctx.SiteData.Principals.Where(p => !p.IsGroup && (group == null || group.Members.Contains(p.Id))).Select(p => new User(ctx, p))) { this.group = group; }

        public User GetById(int id) => new User(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => p.Id == id && !p.IsGroup));

        PrincipalData Find(string login) => Ctx.SiteData.Principals.FirstOrDefault(p => !p.IsGroup && (string.Equals(p.LoginName, login, StringComparison.OrdinalIgnoreCase)
            || string.Equals(p.LoginName?.Split('|').Last(), login?.Split('|').Last(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(p.Email, login, StringComparison.OrdinalIgnoreCase)));

        /// <summary>EnsureUser: adds the user to the site's users when missing (any login is accepted).</summary>
        internal User Ensure(string login)
        {
            var p = Find(login);
            if (p == null)
            {
                var name = login.Split('|').Last();
                p = new PrincipalData { Id = Ctx.SiteData.NextPrincipalId++, LoginName = login.Contains("|") ? login : "i:0#.f|membership|" + login, Title = name.Split('@')[0], Email = name.Contains("@") ? name : null };
                Ctx.SiteData.Principals.Add(p);
                Ctx.Dirty = true;
            }
            return new User(Ctx, p);
        }

        /// <summary>
        /// AddUser and RemoveById do nothing here on a collection that is not a group's, such as
        /// the site users, while the library adds the user to the site or removes it from the site.
        /// </summary>
        public User AddUser(User user)
        {
            if (group != null) Ctx.Queue(() => { if (!group.Members.Contains(user.Id)) group.Members.Add(user.Id); });
            return user;
        }

        public void RemoveById(int id) { if (group != null) Ctx.Queue(() => group.Members.Remove(id)); }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientContext ctx) : this(ctx, () => ctx.SiteData.Principals.Where(p => p.IsGroup)) { }
        internal GroupCollection(ClientContext ctx, Func<IEnumerable<PrincipalData>> source) : base(ctx, () => source().Select(p => new Group(ctx, p))) { }
        public Group GetById(int id) => new Group(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => p.IsGroup && p.Id == id));
    }
}
