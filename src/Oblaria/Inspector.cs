/*
 * Provides a WCF service behavior that, once applied to a host, registers itself as a message
 * inspector on every endpoint dispatcher. The inspector hands each request and reply through
 * unchanged. InspectorBehavior lets configuration attach it, building the inspector with the
 * UnParametro setting as its constructor value.
 */
using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Configuration;

namespace Oblaria
{
    [AttributeUsage(AttributeTargets.Class)]
    class Inspector : Attribute, IDispatchMessageInspector, IServiceBehavior
    {
        private string _unValor;

        public Inspector()
        {
        }

        public Inspector(string unValor)
        {
            _unValor = unValor;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Whatever this returns reaches BeforeSendReply as correlationState for the same call;
            // here that is the request message.
            return request;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // The host calls this while opening. The same instance is added to each endpoint's
            // dispatch runtime, so any field it holds is shared by all endpoints.
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                foreach (EndpointDispatcher ep in dispatcher.Endpoints)
                    ep.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    class InspectorBehavior : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(Inspector); }
        }
        protected override object CreateBehavior()
        {
            return new Inspector(UnParametro);
        }

        /// <summary>
        /// When the configuration omits this attribute, "elValor" is what CreateBehavior passes to
        /// the inspector.
        /// </summary>
        [ConfigurationProperty("UnParametro", DefaultValue = "elValor", IsRequired = false)]
        public string UnParametro
        {
            get { return (string)base["UnParametro"]; }
            set { base["UnParametro"] = value; }
        }
    }
}
