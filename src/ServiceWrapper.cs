using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Session channel to net.tcp://{address}/{service}, address being host[:port].
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/" + service));
            AddKnownTypes(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Mono reads [ServiceKnownType] into each operation's KnownTypes but does not hand them to
        /// the serializer, so an object[] in an object slot fails; each operation's serializer gets
        /// them here. The server calls this on its own endpoint too.
        /// </summary>
        public static void AddKnownTypes(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        private class KnownTypesBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operation;

            public KnownTypesBehavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
            }
        }
    }
}
