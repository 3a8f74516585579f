using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;

namespace HotelService
{
    // Two endpoint behaviours that Mono's WCF needs under fastcgi-mono-server4, registered from
    // Web.config. Mono runs WCF operations on a thread other than the ASP.NET request's: inside an operation
    // HttpContext.Current is null, and so is HostingEnvironment.MapPath (Mono's MapPath goes through
    // HttpContext.Current). This endpoint behavior sets HttpContext.Current for the duration of each call.
    // On IIS/.NET HttpContext.Current is already set (aspNetCompatibilityEnabled) and it does nothing.
    // Mono ignores custom IServiceBehavior/IContractBehavior attributes, so it is registered from
    // Web.config (<behaviorExtensions>).
    public sealed class FlowHttpContextBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint e, BindingParameterCollection p) { }
        public void ApplyClientBehavior(ServiceEndpoint e, ClientRuntime r) { }
        public void ApplyDispatchBehavior(ServiceEndpoint e, EndpointDispatcher ed) { foreach (DispatchOperation op in ed.DispatchRuntime.Operations) Wrap(op); }
        public void Validate(ServiceEndpoint e) { }

        static void Wrap(DispatchOperation op)
        {
            if (op.Invoker != null && !(op.Invoker is Invoker)) op.Invoker = new Invoker(op.Invoker);
        }

        sealed class Invoker : IOperationInvoker
        {
            readonly IOperationInvoker inner;
            public Invoker(IOperationInvoker inner) { this.inner = inner; }
            public bool IsSynchronous { get { return inner.IsSynchronous; } }
            public object[] AllocateInputs() { return inner.AllocateInputs(); }
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                bool set = false;
                if (HttpContext.Current == null)
                {
                    var ctx = FindHttpContext(OperationContext.Current);
                    if (ctx != null) { HttpContext.Current = ctx; set = true; }
                }
                try { return inner.Invoke(instance, inputs, out outputs); }
                finally { if (set) HttpContext.Current = null; }
            }
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback cb, object state) { return inner.InvokeBegin(instance, inputs, cb, state); }
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { return inner.InvokeEnd(instance, out outputs, result); }
        }

        const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // Mono 6.8: OperationContext.RequestContext is System.ServiceModel.Channels.Http.HttpRequestContext;
        // its private field "context" is an AspNetHttpContextInfo whose property "Source" is the HttpContext.
        static HttpContext FindHttpContext(OperationContext oc)
        {
            if (oc == null || oc.RequestContext == null) return null;
            object rc = oc.RequestContext;
            for (var t = rc.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField("context", F);
                if (f == null) continue;
                var info = f.GetValue(rc);
                var p = info == null ? null : info.GetType().GetProperty("Source", F);
                return p == null ? null : p.GetValue(info, null) as HttpContext;
            }
            return null;
        }
    }

    public sealed class FlowHttpContextElement : BehaviorExtensionElement
    {
        public override Type BehaviorType { get { return typeof(FlowHttpContextBehavior); } }
        protected override object CreateBehavior() { return new FlowHttpContextBehavior(); }
    }

    // Every request body reaches the Stream parameter as raw bytes, whatever its Content-Type.
    public sealed class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType) { return WebContentFormat.Raw; }
    }

    // Mono maps only application/xml and application/json to parsed formats; for those it tries to
    // deserialize the Stream parameter from a wrapper element and fails -- with a wrapper element present
    // the fault writer throws and the whole server process dies. Mono can't take a content-type mapper
    // from config (<webMessageEncoding> throws on load; <webHttpBinding> has no contentTypeMapper
    // attribute), so this endpoint behavior swaps one in. Registered from Web.config like the one above.
    public sealed class RawBodyBehavior : IEndpointBehavior
    {
        public void Validate(ServiceEndpoint e)
        {
            if (Type.GetType("Mono.Runtime") == null) return;   // leave IIS/.NET as it was
            var cb = new CustomBinding(e.Binding);
            var enc = cb.Elements.Find<WebMessageEncodingBindingElement>();
            if (enc == null || enc.ContentTypeMapper != null) return;
            enc.ContentTypeMapper = new RawContentTypeMapper();
            e.Binding = cb;
        }
        public void AddBindingParameters(ServiceEndpoint e, BindingParameterCollection p) { }
        public void ApplyClientBehavior(ServiceEndpoint e, ClientRuntime r) { }
        public void ApplyDispatchBehavior(ServiceEndpoint e, EndpointDispatcher d) { }
    }

    public sealed class RawBodyElement : BehaviorExtensionElement
    {
        public override Type BehaviorType { get { return typeof(RawBodyBehavior); } }
        protected override object CreateBehavior() { return new RawBodyBehavior(); }
    }
}
