// Stand-in for the product's THHP server (the dispatch of "Service:Method" calls). Not the product's code.
//
// HOW TO ADD A THHP METHOD (no central list to edit):
//   1. One class per THHP service in Services/<Name>.cs, e.g. Services/ModelService.cs for "UserCore.ModelService":
//
//        [ThhpService("UserCore.ModelService")]
//        public class ModelService
//        {
//            public ModelService(ServerState state) { ... }      // optional; one instance per server start
//
//            // one public method per THHP method, named exactly as the client calls it:
//            public ThhpReply GetLoginCount(ThhpCall call)
//            {
//                string a0 = call.Arg(0);                        // the arguments, as the texts the client sent
//                Teacher t = call.Teacher;                       // the logged-in teacher of call.Session
//                ServerState s = call.State;                     // shared state: Teachers, Garden, Class, Children
//                return ThhpReply.Ok("...");                     // code 0 + text; ThhpReply.Error(code, "message")
//            }
//        }
//
//      The dispatcher finds the class by its attribute through reflection. Every method needs a session that
//      TeacherLogin gave (else it answers code 6, on which ReqHelper logs in again), unless the method carries
//      [ThhpAnonymous]. Calls run one at a time (under ServerState.Sync), so services need no locks of their own.
//   2. Seed data: one small file per service, Data/<Name>.xml (copied to the output); read it with
//      call.State.Data("<Name>") (an XElement, loaded once per server start; change it in place if calls change it).
//      The shared data (teachers, garden, class + term, children, sessions) sits in ServerState, seeded from
//      Data/UserService.xml.
//
// HTTP paths (u.do, img.do, SOAP ...) follow the same pattern: a class in Http/<Name>.cs with [HttpPath("/u.do")]
// implementing IHttpHandler; see HttpHost.cs. Anything else under the HTTP port is a plain file from the www folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace StandInServer
{
    /// <summary>
    /// 按 "Service:Method" 找到服务类与方法并调用。
    /// </summary>
    public class ThhpDispatcher
    {
        private readonly Dictionary<string, object> _services = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly ServerState _state;

        public ThhpDispatcher(ServerState state)
        {
            _state = state;
            foreach (Type t in typeof(ThhpDispatcher).Assembly.GetTypes())
            {
                var attr = t.GetCustomAttribute<ThhpServiceAttribute>();
                if (attr == null) continue;
                var ctor = t.GetConstructor(new[] { typeof(ServerState) });
                _services[attr.Name] = ctor != null ? ctor.Invoke(new object[] { state }) : Activator.CreateInstance(t);
            }
        }

        /// <summary>
        /// 执行一次调用。未知的服务或方法：应答码 404；方法内的异常：应答码 500 与其消息。
        /// </summary>
        public ThhpReply Dispatch(ThhpCall call)
        {
            object svc;
            if (!_services.TryGetValue(call.Service, out svc))
                return ThhpReply.Error(404, "No service " + call.Service);
            MethodInfo m = svc.GetType().GetMethod(call.Method, BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(ThhpCall) }, null);
            if (m == null || m.ReturnType != typeof(ThhpReply))
                return ThhpReply.Error(404, "No method " + call.FullName);
            lock (_state.Sync)
            {
                call.Teacher = _state.TeacherOfSession(call.Session);
                if (call.Teacher == null && m.GetCustomAttribute<ThhpAnonymousAttribute>() == null)
                    return ThhpReply.Error(6, "Session expired");
                try
                {
                    return (ThhpReply)m.Invoke(svc, new object[] { call });
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine("{0}: {1}", call.FullName, e.InnerException);
                    return ThhpReply.Error(500, e.InnerException.Message);
                }
            }
        }
    }

    /// <summary>
    /// 标出一个 THHP 服务类及其服务名（如 "UserCore.UserService"）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ThhpServiceAttribute : Attribute
    {
        public ThhpServiceAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// 标出无需登录会话即可调用的方法（如 TeacherLogin）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ThhpAnonymousAttribute : Attribute { }
}
