// Stand-in for the host's security data types (credentials, users, permission checks).
using System;

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string Card { get; }
        string CellPhone { get; }
        bool IsSessionOpen { get; }
        int Type { get; }
    }

    public interface IUserRole
    {
        string Name { get; }
    }

    public enum PermissionsCheckMode
    {
        AllPermissions
    }
}
