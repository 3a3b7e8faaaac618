/*
 * Rewrites the HTTP status of WCF fault replies to 200 OK. Placed as an attribute on a service
 * class, the service behavior runs when the host opens and attaches an endpoint behavior to each
 * endpoint in the description. That endpoint behavior adds a dispatch message inspector, and the
 * inspector changes the status just before each reply is sent. Clients whose HTTP stack hides the
 * body of non-200 responses, such as Silverlight's browser stack, can then read the fault message.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace FenviTo
{
    public class SilverlightFaultBehavior : Attribute, IServiceBehavior
    {
        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            // No implementation necessary
        }

        /// <summary>
        /// Covers every endpoint present in the service description when the host applies its
        /// behaviors; each endpoint gets its own endpoint behavior instance.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                endpoint.Behaviors.Add(new SilverlightFaultEndpointBehavior());
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // No validation necessary
        }

        #endregion IServiceBehavior Members

        private class SilverlightFaultEndpointBehavior : IEndpointBehavior
        {
            #region IEndpointBehavior Members

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
                // No implementation necessary
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                // No implementation necessary
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                // Registering the inspector on the dispatch runtime makes it see every outgoing
                // reply on this endpoint.
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new SilverlightFaultMessageInspector());
            }

            public void Validate(ServiceEndpoint endpoint)
            {
                // No validation necessary
            }

            #endregion IEndpointBehavior Members

            private class SilverlightFaultMessageInspector : IDispatchMessageInspector
            {
                #region IDispatchMessageInspector Members

                /// <summary>
                /// No state is needed from the request, so the correlation state passed to
                /// BeforeSendReply is null.
                /// </summary>
                public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
                {
                    return null;
                }

                public void BeforeSendReply(ref Message reply, object correlationState)
                {
                    // The reply can be null, for example for one-way operations, so it is checked
                    // before use.
                    if (reply != null)
                    {
                        if (reply.IsFault)
                        {
                            // WCF normally sends faults with HTTP 500; this property tells the
                            // HTTP transport to use 200 instead.
                            HttpResponseMessageProperty property = new HttpResponseMessageProperty();
                            property.StatusCode = HttpStatusCode.OK;
                            // Assigning by name replaces any HttpResponseMessageProperty already
                            // on the reply, so headers set on that earlier property are not sent.
                            reply.Properties[HttpResponseMessageProperty.Name] = property;
                        }
                    }
                }

                #endregion IDispatchMessageInspector Members
            }
        }
    }
}
