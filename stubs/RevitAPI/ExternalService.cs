// Stand-in for Revit's Autodesk.Revit.DB.ExternalService: a registry of services that keeps registered servers by id and the active server ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public partial class ExternalServiceId
    {
        public Guid Guid { get; }

        public ExternalServiceId(Guid guid) { Guid = guid; }

        public override bool Equals(object obj) => obj is ExternalServiceId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public partial interface IExternalServer
    {
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetName();
        string GetVendorId();
        string GetDescription();
    }

    public static partial class ExternalServices
    {
        public static partial class BuiltInExternalServices
        {
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("3a8e1a6e-5d2c-4c0b-9f4e-2c1a7d3e9b10"));
        }
    }

    public partial class ExternalService
    {
        private readonly Dictionary<Guid, IExternalServer> servers = new Dictionary<Guid, IExternalServer>();

        public ExternalServiceId ServiceId { get; }

        internal ExternalService(ExternalServiceId serviceId) { ServiceId = serviceId; }

        public void AddServer(IExternalServer server)
        {
            if (!Equals(server.GetServiceId(), ServiceId))
                throw new ArgumentException("The server does not belong to this service.");
            servers.Add(server.GetServerId(), server);
        }

        public virtual void RemoveServer(Guid serverId) => servers.Remove(serverId);

        public IExternalServer GetServer(Guid serverId) => servers.TryGetValue(serverId, out var server) ? server : null;

        public IList<Guid> GetRegisteredServerIds() => servers.Keys.ToList();
    }

    public partial class MultiServerService : ExternalService
    {
        private List<Guid> activeServerIds = new List<Guid>();

        internal MultiServerService(ExternalServiceId serviceId) : base(serviceId) { }

        public IList<Guid> GetActiveServerIds() => activeServerIds.ToList();

        public void SetActiveServers(IList<Guid> serverIds)
        {
            if (serverIds.Any(id => GetServer(id) == null))
                throw new ArgumentException("Only registered servers can be active.");
            activeServerIds = serverIds.Distinct().ToList();
        }

        public override void RemoveServer(Guid serverId)
        {
            base.RemoveServer(serverId);
            activeServerIds.Remove(serverId);
        }
    }

    public static partial class ExternalServiceRegistry
    {
        /// <summary>
        /// Only the DirectContext3D service is registered in this stub, so GetService gives null
        /// for every other id. Revit's registry also holds its other built-in services.
        /// </summary>
        private static readonly Dictionary<ExternalServiceId, ExternalService> services = new Dictionary<ExternalServiceId, ExternalService>
        {
            { ExternalServices.BuiltInExternalServices.DirectContext3DService, new MultiServerService(ExternalServices.BuiltInExternalServices.DirectContext3DService) }
        };

        public static ExternalService GetService(ExternalServiceId serviceId) => services.TryGetValue(serviceId, out var service) ? service : null;
    }
}
