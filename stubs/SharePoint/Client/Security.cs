// Stand-in for the security part of Microsoft.SharePoint.Client: SecurableObject, role definitions and
// assignments, principals (User, Group), BasePermissions, over the store's principals and assignments.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public enum PrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }
    public enum RoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }
    public enum PermissionKind
    {
        EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 3, DeleteListItems = 4, ApproveItems = 5, OpenItems = 6,
        ViewVersions = 7, DeleteVersions = 8, CancelCheckout = 9, ManagePersonalViews = 10, ManageLists = 12, ViewFormPages = 13,
        AnonymousSearchAccessList = 14, Open = 17, ViewPages = 18, AddAndCustomizePages = 19, ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21, ViewUsageData = 22, CreateSSCSite = 23, ManageSubwebs = 24, CreateGroups = 25, ManagePermissions = 26,
        BrowseDirectories = 27, BrowseUserInfo = 28, AddDelPrivateWebParts = 29, UpdatePersonalWebParts = 30, ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32, UseClientIntegration = 37, UseRemoteAPIs = 38, ManageAlerts = 39, CreateAlerts = 40,
        EditMyUserInfo = 41, EnumeratePermissions = 63, FullMask = 65
    }

    public class BasePermissions
    {
        public long Low { get; set; }
        public long High { get; set; }
        internal static BasePermissions Full() => new BasePermissions { Low = -1, High = 0x7FFFFFFF };
        public void Set(PermissionKind perm)
        {
            if (perm == PermissionKind.FullMask) { Low = -1; High = 0x7FFFFFFF; return; }
            if (perm == PermissionKind.EmptyMask) { Low = 0; High = 0; return; }
            int bit = (int)perm - 1;
            if (bit < 32) Low |= 1L << bit; else High |= 1L << (bit - 32);
        }
        public void Clear(PermissionKind perm)
        {
            int bit = (int)perm - 1;
            if (bit < 32) Low &= ~(1L << bit); else High &= ~(1L << (bit - 32));
        }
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
        public FirstUniqueAncestorSecurableObject FirstUniqueAncestorSecurableObject => new FirstUniqueAncestorSecurableObject(Ctx);

        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            Ctx.Queue(() =>
            {
                if (Unique) return;
                var inherited = copyRoleAssignments ? Ctx.Web.Data.RoleAssignments.Select(a => new RoleAssignmentData { PrincipalId = a.PrincipalId, RoleDefinitionIds = a.RoleDefinitionIds.ToList() }).ToList() : new List<RoleAssignmentData>();
                Assignments.Clear();
                Assignments.AddRange(inherited);
                Unique = true;
            });
        }

        public virtual void ResetRoleInheritance() => Ctx.Queue(() => { Assignments.Clear(); Unique = false; });

        internal List<RoleAssignmentData> Effective => Unique ? Assignments : Ctx.Web.Data.RoleAssignments;
    }

    public class FirstUniqueAncestorSecurableObject : ClientObject
    {
        internal FirstUniqueAncestorSecurableObject(ClientContext ctx) : base(ctx) { }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        readonly SecurableObject owner;
        internal RoleAssignmentCollection(ClientContext ctx, SecurableObject owner) : base(ctx, () => owner.Effective.Select(a => new RoleAssignment(ctx, owner, a))) { this.owner = owner; }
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
            return new RoleAssignment(Ctx, owner, a);
        }
        public RoleAssignment GetByPrincipal(Principal principalToFind) => new RoleAssignment(Ctx, owner, owner.Effective.FirstOrDefault(a => a.PrincipalId == principalToFind.Id));
        public RoleAssignment GetByPrincipalId(int principalId) => new RoleAssignment(Ctx, owner, owner.Effective.FirstOrDefault(a => a.PrincipalId == principalId));
        public Principal Groups => null;
    }

    public class RoleAssignment : ClientObject
    {
        readonly SecurableObject owner;
        readonly RoleAssignmentData data;
        internal RoleAssignment(ClientContext ctx, SecurableObject owner, RoleAssignmentData data) : base(ctx) { this.owner = owner; this.data = data; }
        internal override bool IsNull => data == null;
        public int PrincipalId => data.PrincipalId;
        public Principal Member => Principal.Of(Ctx, Ctx.SiteData.Principals.First(p => p.Id == data.PrincipalId));
        public RoleDefinitionBindingCollection RoleDefinitionBindings => new RoleDefinitionBindingCollection(Ctx, data);
        public void DeleteObject() => Ctx.Queue(() => owner.Assignments.Remove(data));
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
        public void Remove(RoleDefinition roleDefinition)
        {
            if (data == null) Definitions.RemoveAll(d => d.Id == roleDefinition.Id);
            else Ctx.Queue(() => data.RoleDefinitionIds.Remove(roleDefinition.Id));
        }
        public void RemoveAll()
        {
            if (data == null) Definitions.Clear(); else Ctx.Queue(() => data.RoleDefinitionIds.Clear());
        }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientContext ctx) : base(ctx, () => ctx.SiteData.RoleDefinitions.Select(r => new RoleDefinition(ctx, r))) { }
        public RoleDefinition GetByName(string name) => new RoleDefinition(Ctx, Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)));
        public RoleDefinition GetById(int id) => new RoleDefinition(Ctx, Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => r.Id == id));
        public RoleDefinition GetByType(RoleType roleType) => new RoleDefinition(Ctx, Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => r.RoleTypeKind == (int)roleType));
        public RoleDefinition Add(RoleDefinitionCreationInformation parameters)
        {
            var d = new RoleDefinitionData { Id = Ctx.SiteData.RoleDefinitions.Max(r => r.Id) + 1, Name = parameters.Name, Description = parameters.Description, Order = parameters.Order, PermissionsLow = parameters.BasePermissions?.Low ?? 0, PermissionsHigh = parameters.BasePermissions?.High ?? 0 };
            Ctx.Queue(() => Ctx.SiteData.RoleDefinitions.Add(d));
            return new RoleDefinition(Ctx, d);
        }
    }

    public class RoleDefinitionCreationInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public BasePermissions BasePermissions { get; set; }
    }

    public class RoleDefinition : ClientObject
    {
        readonly RoleDefinitionData d;
        internal RoleDefinition(ClientContext ctx, RoleDefinitionData d) : base(ctx) { this.d = d; }
        internal override bool IsNull => d == null;
        internal override void Validate() { if (Loaded && d == null) throw new ServerException("Permission level cannot be found.", "System.ArgumentException"); }
        public int Id => d.Id;
        public string Name { get => d.Name; set => d.Name = value; }
        public string Description { get => d.Description; set => d.Description = value; }
        public int Order => d.Order;
        public bool Hidden => false;
        public RoleType RoleTypeKind => (RoleType)d.RoleTypeKind;
        public BasePermissions BasePermissions { get => new BasePermissions { Low = d.PermissionsLow, High = d.PermissionsHigh }; set { d.PermissionsLow = value.Low; d.PermissionsHigh = value.High; } }
        public void Update() => Ctx.Queue(() => { });
        public void DeleteObject() => Ctx.Queue(() => Ctx.SiteData.RoleDefinitions.Remove(d));
    }

    public class Principal : ClientObject
    {
        internal readonly PrincipalData D;
        internal Principal(ClientContext ctx, PrincipalData d) : base(ctx) { D = d; }
        internal static Principal Of(ClientContext ctx, PrincipalData d) => d.IsGroup ? new Group(ctx, d) : (Principal)new User(ctx, d);
        internal override bool IsNull => D == null;
        internal override void Validate() { if (Loaded && D == null) throw new ServerException("User cannot be found.", "System.ArgumentException"); }
        public int Id => D.Id;
        public string LoginName => D.LoginName;
        public string Title { get => D.Title; set => D.Title = value; }
        public bool IsHiddenInUI => false;
        public PrincipalType PrincipalType => D.IsGroup ? PrincipalType.SharePointGroup : D.LoginName != null && D.LoginName.StartsWith("c:0") ? PrincipalType.SecurityGroup : PrincipalType.User;
    }

    public class User : Principal
    {
        internal User(ClientContext ctx, PrincipalData d) : base(ctx, d) { }
        public string Email { get => D.Email; set => D.Email = value; }
        public bool IsSiteAdmin { get => D.IsSiteAdmin; set => D.IsSiteAdmin = value; }
        public UserIdInfo UserId => new UserIdInfo { NameId = D.LoginName, NameIdIssuer = "urn:federation:microsoftonline" };
        public string UserPrincipalName => D.LoginName?.Split('|').Last();
        public GroupCollection Groups => new GroupCollection(Ctx, () => D == null ? throw new ServerException("User cannot be found.", "System.ArgumentException")
            : Ctx.SiteData.Principals.Where(p => p.IsGroup && p.Members.Contains(D.Id)));
        public void Update() => Ctx.Queue(() => { });
    }

    public class UserIdInfo
    {
        public string NameId { get; set; }
        public string NameIdIssuer { get; set; }
    }

    public class Group : Principal
    {
        internal Group(ClientContext ctx, PrincipalData d) : base(ctx, d) { }
        public string Description { get => D.Description; set => D.Description = value; }
        public UserCollection Users => new UserCollection(Ctx, D);
        public Principal Owner { get => Ctx.SiteData.Principals.Where(p => p.Id == D.OwnerId).Select(p => Of(Ctx, p)).FirstOrDefault(); set => D.OwnerId = value.Id; }
        public string OwnerTitle => Owner?.Title;
        public bool AllowMembersEditMembership { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public void Update() => Ctx.Queue(() => { });
    }

    public class UserCreationInformation
    {
        public string LoginName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
    }

    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        readonly PrincipalData group;
        internal UserCollection(ClientContext ctx, PrincipalData group)
            : base(ctx, () => ctx.SiteData.Principals.Where(p => !p.IsGroup && (group == null || group.Members.Contains(p.Id))).Select(p => new User(ctx, p))) { this.group = group; }

        public User GetById(int id) => new User(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => p.Id == id && !p.IsGroup));
        public User GetByEmail(string emailAddress) => new User(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => string.Equals(p.Email, emailAddress, StringComparison.OrdinalIgnoreCase)));
        public User GetByLoginName(string loginName) => new User(Ctx, Find(loginName));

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

        public User Add(UserCreationInformation parameters)
        {
            var u = Ensure(parameters.LoginName ?? parameters.Email);
            if (parameters.Email != null) u.D.Email = parameters.Email;
            if (parameters.Title != null) u.D.Title = parameters.Title;
            if (group != null) Ctx.Queue(() => { if (!group.Members.Contains(u.Id)) group.Members.Add(u.Id); });
            return u;
        }

        public User AddUser(User user)
        {
            if (group != null) Ctx.Queue(() => { if (!group.Members.Contains(user.Id)) group.Members.Add(user.Id); });
            return user;
        }

        public void RemoveById(int id) { if (group != null) Ctx.Queue(() => group.Members.Remove(id)); }
        public void RemoveByLoginName(string loginName) { var p = Find(loginName); if (p != null) RemoveById(p.Id); }
        public void Remove(User user) => RemoveById(user.Id);
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientContext ctx) : this(ctx, () => ctx.SiteData.Principals.Where(p => p.IsGroup)) { }
        internal GroupCollection(ClientContext ctx, Func<IEnumerable<PrincipalData>> source) : base(ctx, () => source().Select(p => new Group(ctx, p))) { }
        public Group GetByName(string name) => new Group(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => p.IsGroup && string.Equals(p.Title, name, StringComparison.OrdinalIgnoreCase)));
        public Group GetById(int id) => new Group(Ctx, Ctx.SiteData.Principals.FirstOrDefault(p => p.IsGroup && p.Id == id));
        public Group Add(GroupCreationInformation parameters)
        {
            var d = new PrincipalData { IsGroup = true, Title = parameters.Title, LoginName = parameters.Title, Description = parameters.Description };
            Ctx.Queue(() =>
            {
                if (Ctx.SiteData.Principals.Any(p => p.IsGroup && string.Equals(p.Title, d.Title, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException($"The specified name is already in use.");
                d.Id = Ctx.SiteData.NextPrincipalId++;
                Ctx.SiteData.Principals.Add(d);
            });
            return new Group(Ctx, d);
        }
        public void RemoveById(int id) => Ctx.Queue(() => Ctx.SiteData.Principals.RemoveAll(p => p.IsGroup && p.Id == id));
        public void Remove(Group group) => RemoveById(group.Id);
    }
}
