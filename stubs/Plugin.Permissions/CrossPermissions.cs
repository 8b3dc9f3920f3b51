// Stand-in for the Plugin.Permissions package and the phone's permission store: each permission
// starts unknown, and a request grants it (as a user tapping Allow) for the rest of the run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Unknown, Granted }

    public enum Permission { Camera }
}

namespace Plugin.Permissions
{
    public class LocationPermission { }

    public class CameraPermission { }

    public class CrossPermissions
    {
        /// <summary>The Host puts a new store here when a run starts.</summary>
        public static CrossPermissions Current { get; set; } = new CrossPermissions();

        readonly HashSet<Type> granted = new HashSet<Type>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() =>
            Task.FromResult(granted.Contains(typeof(T)) ? PermissionStatus.Granted : PermissionStatus.Unknown);

        public Task<PermissionStatus> RequestPermissionAsync<T>()
        {
            granted.Add(typeof(T));
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}
